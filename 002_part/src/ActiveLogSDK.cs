/*
 * At startup, adds the app version to Common's shared extra-message dictionary, initializes the
 * log SDK from Common's settings, then reports the Launch point, which first triggers Analyser's
 * static setup.
 */
using System;
using UnityEngine;

public class ActiveLogSDK : MonoBehaviour
{
    private void Start()
    {
        Common.Instance.extMsg.Add("Version", Application.version);


        LogSDK.LogInitParam param = new LogSDK.LogInitParam();
        param.project = Common.project;
        param.logstore = Common.logstore;
        param.endpoint = Common.endpoint;
        param.topic = Common.defaultTopic;
        param.accesskeyId = Common.accesskeyId;
        param.accessKey = Common.accessKey;
        LogSDK.Log.OnInit(param);

        Analyser.PrintPoint(Analyser.AnalysePoint.Launch);
    }


}
