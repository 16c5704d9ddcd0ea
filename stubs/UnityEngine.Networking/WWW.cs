// Stand-in for UnityEngine.WWW and WWWForm (Unity engine's older web classes, not rebuilt here): the
// members this project calls. The form's fields are real data; loading a URL is the job of issue [5/8].
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        // Unity starts loading the URL as soon as the object is made.
        public WWW(string url) => throw new NotImplementedException("[5/8]");

        public override bool keepWaiting => throw new NotImplementedException("[5/8]");
        public string text => throw new NotImplementedException("[5/8]");
        public Texture2D texture => throw new NotImplementedException("[5/8]");
    }

    public class WWWForm
    {
        internal sealed class Field
        {
            public string name;
            public byte[] contents;
            public string fileName;
        }

        internal readonly List<Field> fields = new List<Field>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new Field { name = fieldName, contents = Encoding.UTF8.GetBytes(value) });
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            fields.Add(new Field { name = fieldName, contents = contents, fileName = fileName });
        }
    }
}
