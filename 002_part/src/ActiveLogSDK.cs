using System;
using UnityEngine;

public class ActiveLogSDK : MonoBehaviour
{
    private void Start()
    {
        // Must run before Analyser is first used: its static constructor copies the first extMsg
        // entry. Adding an existing key throws.
        Common.Instance.extMsg.Add("Version", Application.version);


        LogSDK.LogInitParam param = new LogSDK.LogInitParam();
        param.project = "ugc-log";
        param.logstore = "ugc-log-store";
        param.endpoint = "us-east-1.log.aliyuncs.com";
        param.topic = "ugc";
        param.accesskeyId = "YOUR_ACCESS_KEY_ID";
        param.accessKey = "YOUR_ACCESS_KEY_SECRET";
        LogSDK.Log.OnInit(param);

        Analyser.PrintPoint(Analyser.AnalysePoint.Launch);
    }


}
