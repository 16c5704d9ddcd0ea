/*
 * Logs fixed analysis points through the log SDK, each with a prebuilt payload. The static
 * constructor builds one dictionary per AnalysePoint, in enum order, holding the point's name plus
 * the first entry enumerated from Common's extra-message dictionary. That dictionary must be
 * non-empty before Analyser is first used.
 */
using System.Collections.Generic;

public class Analyser
{
    private static Dictionary<string, string> user = new Dictionary<string, string>();

    public enum AnalysePoint
    {
        Launch,
        Login,
        Export,
        SaveXML,
        ImportXML,
        UploadGLB,
    }

    static Analyser()
    {
        System.Collections.Generic.Dictionary<string, string>.Enumerator e = Common.Instance.extMsg.GetEnumerator();
        e.MoveNext();
        string[] enumStrs = System.Enum.GetNames(typeof(AnalysePoint));
        for (int i = 0; i < enumStrs.Length; i++)
        {
            var dic = new Dictionary<string, string>();
            dic.Add(Common.AnalysePoint, enumStrs[i]);
            dic.Add(e.Current.Key, e.Current.Value);
            dicCache.Add(dic);
        }
    }

    public static void PrintPoint(AnalysePoint analysePoint)
    {
        // The enum value indexes the cache, which was filled in the same value order 0 to 5.
        LogSDK.Log.log(Common.AnalysePoint, false, dicCache[(int)analysePoint], false);
    }

    static List<Dictionary<string, string>> dicCache = new List<Dictionary<string, string>>();
}
