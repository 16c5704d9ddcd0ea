// Stand-in for UnityEngine.WWW and WWWForm (Unity engine's older web classes, not rebuilt here): the
// members this project calls. WWW loads its URL (file URLs, and http on HttpClient) through a
// UnityWebRequest as soon as it is made; a coroutine yielding it waits until the load is done. The
// form's fields are real data, encoded as Unity sends them: multipart/form-data when a field carries
// binary data, application/x-www-form-urlencoded otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        readonly UnityWebRequestAsyncOperation operation;

        // Unity starts loading the URL as soon as the object is made.
        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            operation = request.SendWebRequest();
        }

        public override bool keepWaiting => !operation.isDone;

        /// <summary>The loaded bytes as UTF-8 text; empty while loading or when nothing could be loaded.</summary>
        public string text => operation.isDone && request.downloadHandler.data != null ? request.downloadHandler.text : "";

        /// <summary>A new texture of the loaded image each time, as in Unity; a blank 8×8 one when there is no image.</summary>
        public Texture2D texture
        {
            get
            {
                var image = new Texture2D(2, 2);
                if (!operation.isDone || request.downloadHandler.data == null || !image.LoadImage(request.downloadHandler.data))
                {
                    image = new Texture2D(8, 8);
                }
                return image;
            }
        }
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

        /// <summary>The request body of the form and its Content-Type.</summary>
        internal byte[] Encode(out string contentType)
        {
            var body = new MemoryStream();
            if (!fields.Exists(field => field.fileName != null))
            {
                var pairs = new List<string>();
                foreach (var field in fields)
                {
                    pairs.Add(Uri.EscapeDataString(field.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(field.contents)));
                }
                contentType = "application/x-www-form-urlencoded";
                return Encoding.UTF8.GetBytes(string.Join("&", pairs));
            }
            string boundary = Guid.NewGuid().ToString("N");
            foreach (var field in fields)
            {
                var head = new StringBuilder();
                head.Append("--").Append(boundary).Append("\r\n");
                head.Append("Content-Disposition: form-data; name=\"").Append(field.name).Append('"');
                if (field.fileName != null)
                {
                    head.Append("; filename=\"").Append(field.fileName).Append('"');
                }
                head.Append("\r\n");
                head.Append(field.fileName != null ? "Content-Type: application/octet-stream" : "Content-Type: text/plain; charset=\"utf-8\"");
                head.Append("\r\n\r\n");
                Write(body, Encoding.UTF8.GetBytes(head.ToString()));
                Write(body, field.contents);
                Write(body, Encoding.ASCII.GetBytes("\r\n"));
            }
            Write(body, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
            contentType = "multipart/form-data; boundary=" + boundary;
            return body.ToArray();
        }

        static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
