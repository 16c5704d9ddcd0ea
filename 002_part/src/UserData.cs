/*
 * Keeps one shared user session and wraps the avatar editor's backend calls and its Amazon S3
 * transfers. Login checks a key against the account endpoint, keeps it as the Authorization value
 * for every later request, then loads the profile image and the avatar list. GetAvatarIdByFileName
 * finds or creates an avatar by name and records its id, which GetFilesAsync later reads. A
 * typical upload runs CheckS3Credentials, then UploadFileToS3Async, then SaveResourceAsync and
 * UploadAvatarCover. Each request to ServerAddress is polled until done, and its JSON reply is
 * read as a code (0 counts as success), a data payload and a message.
 */
using System;
using System.IO;
using System.Text;
using Amazon;
using Amazon.Runtime;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using System.Threading.Tasks;

using Amazon.S3;
using Amazon.S3.Model;
using UnityEngine.Rendering;


/// <summary>
/// Plain class reached only through Instance; the avatar list, file list, credentials and target
/// key are shared by all callers of that instance.
/// </summary>
public class UserData
{
    private static UserData _instance;

    /// <summary>
    /// Loaded once, when Instance first runs; every request URL is built as
    /// configSetting.ServerAddress plus one of the path constants below.
    /// </summary>
    private static ConfigSetting configSetting;

    public const string TOKEN_HEADER_KEY = "Authorization";
    public const string UserInfo = "/v1/account/info";
    public const string CreateOrEditAvatar = "/v1/editor/avatar/save";

    public const string GetAvatarList = "/v1/editor/avatar/list";

    public const string UploadFile = "/v1/editor/avatar/file/upload-resource";

    public const string GetFiles = "/v1/editor/avatar/files";

    public const string GetS3TempCredentials = "/v1/editor/getS3TempCredentials";

    public const string SaveResource = "/v1/editor/avatar/file/save-resource";

    public const string AvatarCover = "/v1/editor/avatar/upload-cover";

    public const string DELETEAVATAR = "/v1/editor/avatar/delete";

    /// <summary>
    /// Sent as the Authorization header on every backend request; Login overwrites it only after
    /// the server accepts a key.
    /// </summary>
    public string SecretKey = "YOUR_SECRET_KEY";
    /// <summary>
    /// Static, so it stays set for the whole process once a login succeeds; nothing in this class
    /// clears it.
    /// </summary>
    public static bool isLogin = false;
    public string userName;
    public string head_img;
    /// <summary>
    /// Filled from data.update_times at login; stays 0 when that field is missing or isn't an
    /// integer.
    /// </summary>
    public int lastUploadTimes;
    public Texture2D headIconTex;
    /// <summary>
    /// Local mirror of the server's avatars: replaced by GetAvatarListAsync, added to by
    /// CreateAvatar and trimmed by DeleteAvatar; GetAvatarIdByFileName searches it by name.
    /// </summary>
    public List<AvatarInfo> avatars = new List<AvatarInfo>();

    public List<FIles> files = new List<FIles>();

    /// <summary>
    /// Set by a successful CheckS3Credentials and read by DownloadFileFromS3Async;
    /// UploadFileToS3Async uses its own parameter instead of this field.
    /// </summary>
    private S3Credentials s3Credentials;
    /// <summary>
    /// Object key of the last upload (credential dir + "/" + file name), written by
    /// UploadFileToS3Async and read by DownloadFileFromS3Async.
    /// </summary>
    private string targetFilePath;

    /// <summary>
    /// Id chosen by the last GetAvatarIdByFileName call; GetFilesAsync sends it, so that call must
    /// come first.
    /// </summary>
    private ulong lastUsedAvatarId;

    public static UserData Instance
    {
        get
        {
            // First access loads the settings before creating the instance, so every request
            // method can rely on configSetting being set.
            if (_instance == null)
            {
                configSetting = ConfigSetting.GetOrCreateSettings();
                _instance = new UserData();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Replaces avatars with the server's list only when code is 0 and data is non-null; on any
    /// failure the old list stays as it was.
    /// </summary>
    private async Task GetAvatarListAsync()
    {
        using (UnityWebRequest request = new UnityWebRequest(configSetting.ServerAddress + GetAvatarList))
        {
            request.method = UnityWebRequest.kHttpVerbPOST;
            request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);
            request.downloadHandler = new DownloadHandlerBuffer();
            var opt = request.SendWebRequest();
            // Task.Yield hands control back and resumes on a later continuation, so this loop
            // checks isDone repeatedly without blocking the caller.
            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {
                var result = JsonConvert.DeserializeObject(www.downloadHandler.text);
                if (int.Parse((result as JContainer)["code"].ToString()) == 0)
                {

                    var data = (result as JContainer)["data"];
                    // A null data token, or a JSON null, leaves the current list untouched instead
                    // of clearing it.
                    if (data != null && data.Type != JTokenType.Null)
                    {
                        avatars = JsonConvert.DeserializeObject<List<AvatarInfo>>(data.ToString());
                    }
                }
                else
                {
                    var message = (result as JContainer)["message"];
                    UIPopBase<UITips>.Instance.Show(message.ToString());
                }
            }
            else
            {
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", GetAvatarList, request.error));
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", GetAvatarList, request.downloadHandler.text));
            }
        }
    }

    /// <summary>
    /// Returns true only when the server answers code 0; a rejected key shows the server message in
    /// the login panel, and a transport failure shows the InvalidKey tip.
    /// </summary>
    public async Task<bool> Login(string securt_key)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(configSetting.ServerAddress + UserInfo))
        {
            request.SetRequestHeader(TOKEN_HEADER_KEY, securt_key);
            request.downloadHandler = new DownloadHandlerBuffer();
            var opt = request.SendWebRequest();
            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {
                var result = JsonConvert.DeserializeObject(www.downloadHandler.text);
                if (int.Parse((result as JContainer)["code"].ToString()) == 0)
                {
                    // Stored only here, after acceptance, so a rejected key never replaces the one
                    // later requests use.
                    SecretKey = securt_key;
                    isLogin = true;
                    var data = (result as JContainer)["data"];
                    userName = data["name"].ToString();
                    head_img = data["head_img"].ToString();
                    lastUploadTimes = 0;

                    // The ?. passes null when update_times is absent; TryParse then fails and sets
                    // lastUploadTimes to 0.
                    int.TryParse(data["update_times"]?.ToString(), out lastUploadTimes);


                    LogSDK.Log.log(string.Format("update_times:{0}", lastUploadTimes));

                    // Awaited in order: the profile image first, then the avatar list. Neither
                    // throws on a failed request, so login still returns true when they fail and
                    // only tips or warnings show.
                    await GetHeadIconAsync(head_img);
                    await GetAvatarListAsync();
                    return true;
                }
                else
                {
                    var message = (result as JContainer)["message"];
                    UIPopBase<UILoginPopPanel>.Instance.tips.text = message.ToString();
                    return false;
                }
            }
            else
            {
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", UserData.UserInfo, request.error));
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", UserData.UserInfo, request.downloadHandler.text));
                UIPopBase<UILoginPopPanel>.Instance.tips.text = Language.GetTips("InvalidKey");
                return false;
            }
        }
    }

    /// <summary>
    /// Downloads the image at the given URL into headIconTex; on failure headIconTex keeps its old
    /// value and a tip is shown.
    /// </summary>
    private async Task GetHeadIconAsync(string head_img)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(head_img))
        {
            request.downloadHandler = new DownloadHandlerTexture();
            var opt = request.SendWebRequest();
            while (!opt.isDone)
            {
                // Polls every 100 ms instead of yielding, so the image can finish up to 100 ms
                // before this loop notices.
                await Task.Delay(100);
            }

            if (opt.webRequest.result == UnityWebRequest.Result.Success)
            {
                headIconTex = (opt.webRequest.downloadHandler as DownloadHandlerTexture).texture;
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("Failloadprofile"));
                LogSDK.Log.warning(string.Format("Failloadprofile,{0}", request.error));
            }
        }
    }


    /// <summary>
    /// Asks the server to delete the avatar and, only when code is 0, drops the matching entry from
    /// avatars; if no local entry has that guid, only the log line follows.
    /// </summary>
    public async Task DeleteAvatar(ulong avatarId)
    {
        using (UnityWebRequest request = new UnityWebRequest(configSetting.ServerAddress + DELETEAVATAR))
        {
            request.method = UnityWebRequest.kHttpVerbPOST;
            //以json格式请求数据
            request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);

            // Body is {"avatar_guid": id}, with the id written as a JSON number.
            var content = new JObject(new JProperty("avatar_guid", avatarId));

            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
            request.downloadHandler = new DownloadHandlerBuffer();
            var opt = request.SendWebRequest();
            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {
                var result = JsonConvert.DeserializeObject(www.downloadHandler.text);

                if (int.Parse((result as JContainer)["code"].ToString()) == 0)
                {
                    // Matches on guid; Find returns null when the avatar isn't in the local list,
                    // and the null check skips Remove.
                    AvatarInfo avatarInfo = avatars.Find(avatar => avatar.guid == avatarId);
                    if (avatarInfo != null)
                    {
                        avatars.Remove(avatarInfo);
                    }
                    LogSDK.Log.log($"delete avatar:{avatarId} success");
                }
                else
                {
                    UIPopBase<UITips>.Instance.Show((result as JContainer)["message"].ToString());
                }
            }
            else
            {
                LogSDK.Log.warning($"delete avatar:{avatarId} fail");
                LogSDK.Log.warning(string.Format("request:{0}have error:{1}", DELETEAVATAR, request.error));
                LogSDK.Log.warning(string.Format("request:{0}have error:{1}", DELETEAVATAR, request.downloadHandler.text));
            }
            request.uploadHandler.Dispose();
        }
    }
    /// <summary>
    /// Fetches the file list for lastUsedAvatarId and replaces files with it; if
    /// GetAvatarIdByFileName failed, that id is ulong.MaxValue and is sent as is.
    /// </summary>
    public async Task GetFilesAsync()
    {
        ulong avatarId = lastUsedAvatarId;


        var content = new JObject
        {
            new JProperty("avatar_guid", avatarId)
        };


        using var request = new UnityWebRequest(configSetting.ServerAddress + GetFiles);
        request.method = UnityWebRequest.kHttpVerbPOST;
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
        request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);
        request.downloadHandler = new DownloadHandlerBuffer();
        var opt = request.SendWebRequest();
        while (!opt.isDone)
        {
            await Task.Yield();
        }

        var www = opt.webRequest;
        if (www.result == UnityWebRequest.Result.Success)
        {
            var result = JsonConvert.DeserializeObject(www.downloadHandler.text);

            if (int.Parse((result as JContainer)["code"].ToString()) == 0)
            {
                var data = (result as JContainer)["data"];

                // A JSON null data gives a null list here, which the check below guards before
                // logging the count and each entry.
                files = JsonConvert.DeserializeObject<List<FIles>>(data.ToString());
                if (files != null)
                {
                    Debug.Log(files.Count);
                    files.ForEach(file => { Debug.Log(file.ToString()); });
                }
            }
            else
            {
                UIPopBase<UITips>.Instance.Show((result as JContainer)["message"].ToString());
            }
        }
        else
        {
            Debug.Log(string.Format("request:{0} have error:{1}", GetFiles, request.error));
            Debug.Log(string.Format("request:{0} have error:{1}", GetFiles, request.downloadHandler.text));
        }
        request.uploadHandler.Dispose();
    }


    /// <summary>
    /// success is true only when the server returned code 0; avatarId is set only in that case.
    /// </summary>
    public class ResultForCreateAvatar
    {
        public bool success;
        public ulong avatarId;
    }
    /// <summary>
    /// Creates a new avatar named after the file and adds the server's returned AvatarInfo to
    /// avatars; any failure returns success false with avatarId 0.
    /// </summary>
    private async Task<ResultForCreateAvatar> CreateAvatar(string fileName)
    {
        using (UnityWebRequest request = new UnityWebRequest(configSetting.ServerAddress + CreateOrEditAvatar))
        {
            request.method = UnityWebRequest.kHttpVerbPOST;
            //以json格式请求数据
            request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);

            // guid is sent as 0, and both name and introduce are set to fileName.
            var content = new JObject
            {
                new JProperty("guid", 0),
                new JProperty("name", fileName),
                new JProperty("introduce", fileName),
            };

            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
            request.downloadHandler = new DownloadHandlerBuffer();
            var opt = request.SendWebRequest();
            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {
                var result = JsonConvert.DeserializeObject(www.downloadHandler.text);

                if (int.Parse((result as JContainer)["code"].ToString()) == 0)
                {
                    AvatarInfo avatar = JsonConvert.DeserializeObject<AvatarInfo>((result as JContainer)["data"].ToString());

                    // Adding it locally lets a later GetAvatarIdByFileName with the same name find
                    // it without another create request.
                    avatars.Add(avatar);

                    return new ResultForCreateAvatar
                    {
                        success = true,
                        avatarId = avatar.guid
                    };
                }
                else
                {
                    LogSDK.Log.warning(string.Format("request:{0}have error:{1}", CreateOrEditAvatar, (result as JContainer)["message"].ToString()));
                }

            }
            else
            {
                LogSDK.Log.warning(string.Format("request:{0}have error:{1}", CreateOrEditAvatar, request.error));
                LogSDK.Log.warning(string.Format("request:{0}have error:{1}", CreateOrEditAvatar, request.downloadHandler.text));
            }
            request.uploadHandler.Dispose();
        }
        return new ResultForCreateAvatar
        {
            success = false,
        };
    }

    /// <summary>
    /// isNew tells whether a create request was made (true even when it failed); avatarId is
    /// ulong.MaxValue when no id was obtained.
    /// </summary>
    public class ResultForGetAvatar
    {
        public bool success;
        public bool isNew;
        public ulong avatarId;
    }

    /// <summary>
    /// Looks in avatars for an entry whose name equals fileName and creates one on the server if
    /// none matches. Example: with "hero" already in the list, it returns success true, isNew false
    /// and that guid without any request.
    /// </summary>
    public async Task<ResultForGetAvatar> GetAvatarIdByFileName(string fileName)
    {
        bool savResult = false;
        bool isNew = false;
        // ulong.MaxValue marks "no id", since a failed create leaves this value in place.
        ulong avatarId = ulong.MaxValue;
        AvatarInfo avatar = avatars.Find(avatarInfo => avatarInfo.name == fileName);
        if (avatar != null)
        {
            avatarId = avatar.guid;
            isNew = false;
            savResult = true;
        }
        else
        {
            var result = await CreateAvatar(fileName);
            if (result.success)
            {
                avatarId = result.avatarId;
            }
            savResult = result.success;
            isNew = true;
        }
        // Set in every case, success or not, so GetFilesAsync always acts on the last lookup.
        lastUsedAvatarId = avatarId;
        return new ResultForGetAvatar
        {
            success = savResult,
            isNew = isNew,
            avatarId = avatarId,
        };


    }

    /// <summary>
    /// s3Credentials is null on any failure; errMsg is filled only when the server replied with a
    /// non-zero code.
    /// </summary>
    public struct S3CredentialsStuct
    {
        public S3Credentials s3Credentials;
        public string errMsg;

    }

    /// <summary>
    /// Asks the backend for temporary S3 credentials for one avatar and also keeps them in the
    /// s3Credentials field for DownloadFileFromS3Async.
    /// </summary>
    public async Task<S3CredentialsStuct> CheckS3Credentials(ulong avatarId)
    {
        var content = new JObject(new JProperty("avatar_guid", avatarId));

        using (UnityWebRequest request = new UnityWebRequest(configSetting.ServerAddress + GetS3TempCredentials))
        {
            request.method = UnityWebRequest.kHttpVerbPOST;
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
            request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);
            request.downloadHandler = new DownloadHandlerBuffer();
            var opt = request.SendWebRequest();
            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {
                var result = JsonConvert.DeserializeObject<JObject>(www.downloadHandler.text);
                // Value<string> reads the code whether the JSON holds it as a number or a string,
                // before it is parsed.
                if (int.Parse(result.Value<string>("code")) == 0)
                {
                    var data = result["data"];

                    s3Credentials = JsonConvert.DeserializeObject<S3Credentials>(data.ToString());

                    LogSDK.Log.log(string.Format("CheckS3Credentials avatarid:{0}", avatarId));

                    return new S3CredentialsStuct
                    {
                        s3Credentials = s3Credentials
                    };

                }
                else
                {
                    // The trailing CRLF lets callers join messages from several calls into one
                    // multi-line text.
                    return new S3CredentialsStuct
                    {
                        s3Credentials = null,
                        errMsg = result["message"].ToString() + "\r\n",
                    };
                }
            }
            else
            {
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", GetS3TempCredentials, request.error));
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", GetS3TempCredentials, request.downloadHandler.text));

                // A transport failure returns null credentials with errMsg left null; the details
                // go only to the warning log.
                return new S3CredentialsStuct
                {
                    s3Credentials = null
                };

            }
        }
    }


    /// <summary>
    /// Reports bytes: total is the file length, current is an estimate of the bytes sent so far.
    /// </summary>
    public delegate void UploadProgressCallBack(long total, long current);

    public delegate void UploadErrorCallBack(string message);


    /// <summary>
    /// errMeg is never set by UploadFileToS3Async; failures go through errorCallback or the warning
    /// log instead.
    /// </summary>
    public class ResultForUploadFile
    {
        public bool success;
        public string remotePath;

        public string errMeg;

    }

    /// <summary>
    /// Sends a local file to S3 as a multipart upload using the given temporary credentials. A
    /// missing file returns success false; a part answered with a status other than OK calls
    /// errorCallback and returns null, so callers must handle both.
    /// </summary>
    public async Task<ResultForUploadFile> UploadFileToS3Async(string localFilePath, S3Credentials s3Credentials, UploadProgressCallBack progressCallback, UploadErrorCallBack errorCallback)
    {
        if (!File.Exists(localFilePath))
        {
            LogSDK.Log.warning(string.Format("glb path:{0} not found", localFilePath));
            return new ResultForUploadFile
            {
                success = false
            };
        }


        using (FileStream inputStream = new FileStream(localFilePath, FileMode.Open))
        {

            long fileLength = inputStream.Length;

            string fileName = Path.GetFileName(localFilePath);

            LogSDK.Log.log(s3Credentials.dir);
            // Remembered in the field so DownloadFileFromS3Async can read the same object back.
            targetFilePath = s3Credentials.dir + "/" + fileName;
            LogSDK.Log.log("Upload " + localFilePath + " to s3://" + targetFilePath);

            // Part size is 5 × 2^20 = 5,242,880 bytes, the smallest part S3 accepts for every part
            // but the last.
            long partMinSize = 5 * (long)Math.Pow(2, 20);
            long filePosition = 0;

            List<PartETag> partTags = new List<PartETag>();
            int number = 1;

            // Session credentials carry the token, which temporary keys need; the client is bound
            // to the us-east-1 region.
            var sessionCredentials = new SessionAWSCredentials(s3Credentials.accessKey, s3Credentials.secret, s3Credentials.token);

            using var client = new AmazonS3Client(sessionCredentials, Amazon.RegionEndpoint.USEast1);

            InitiateMultipartUploadRequest initiateMultipartUploadRequest = new InitiateMultipartUploadRequest
            {
                BucketName = s3Credentials.bucket,
                Key = targetFilePath,
            };


            // The UploadId returned here ties each part and the final complete request to this one
            // upload.
            var initResponse = await client.InitiateMultipartUploadAsync(initiateMultipartUploadRequest);

            while (filePosition < fileLength)
            {
                // The last part takes what is left. Example: a 12 MiB file gives parts of 5, 5 and
                // 2 MiB numbered 1, 2 and 3, and an empty file sends no parts.
                long partSize = Math.Min(partMinSize, (fileLength - filePosition));

                UploadPartRequest uploadRequest = new UploadPartRequest
                {
                    BucketName = s3Credentials.bucket,
                    Key = targetFilePath,
                    UploadId = initResponse.UploadId,
                    PartNumber = number,
                    PartSize = partSize,
                    InputStream = inputStream,
                };
                // Every part request reads from the same stream; PartSize caps each read, so the
                // stream position advances part by part in step with filePosition.
                uploadRequest.StreamTransferProgress += (sender, args) =>
                {
                    // Adds bytes of finished parts to this part's progress. Example: during part 2
                    // with 1 MiB sent, current = 1 × 5 MiB + 1 MiB = 6 MiB of 12 MiB.
                    progressCallback?.Invoke(fileLength, (number - 1) * partMinSize + args.TransferredBytes);
                };


                var uploadResponse = await client.UploadPartAsync(uploadRequest);

                if (uploadResponse.HttpStatusCode != System.Net.HttpStatusCode.OK)
                {
                    errorCallback?.Invoke("Upload " + localFilePath + " error!");
                    return null;
                }

                // ETags are collected in part order; the complete request needs one per part with
                // its number.
                partTags.Add(new PartETag(uploadResponse));
                filePosition += partSize;
                number++;
            }

            CompleteMultipartUploadRequest compRequest = new CompleteMultipartUploadRequest
            {
                BucketName = s3Credentials.bucket,
                Key = targetFilePath,
                UploadId = initResponse.UploadId,
                PartETags = partTags
            };

            // S3 joins the parts into one object only when this completes.
            var comResponse = await client.CompleteMultipartUploadAsync(compRequest);

            // Success depends only on S3 returning a non-empty Location, which is also passed back
            // as remotePath.
            return new ResultForUploadFile
            {
                success = !string.IsNullOrEmpty(comResponse.Location),
                remotePath = comResponse.Location
            };
        }
    }



    /// <summary>
    /// Reads back the object at targetFilePath into Write.glb in the persistent folder, so it needs a
    /// successful CheckS3Credentials and UploadFileToS3Async first.
    /// </summary>
    public async Task DownloadFileFromS3Async()
    {
        try
        {

            var sessionCredentials = new SessionAWSCredentials(s3Credentials.accessKey, s3Credentials.secret, s3Credentials.token);

            using var client = new AmazonS3Client(sessionCredentials, Amazon.RegionEndpoint.USEast1);
            GetObjectRequest request = new GetObjectRequest
            {
                BucketName = s3Credentials.bucket,
                Key = targetFilePath
            };

            using (GetObjectResponse response = await client.GetObjectAsync(request))
            using (Stream responseStream = response.ResponseStream)
            {
                MemoryStream memoryStream = new MemoryStream();
                int count = 0;
                byte[] buffer = new byte[1024];
                // Copies the body in 1024-byte chunks into memory before writing, so the whole
                // object is held in memory at once.
                while ((count = responseStream.Read(buffer, 0, 1024)) > 0)
                {
                    memoryStream.Write(buffer, 0, count);
                }
                memoryStream.Position = 0;

                // Overwrites any existing Write.glb in the persistent data folder.
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "Write.glb"), memoryStream.ToArray());
            }
        }
        catch (AmazonS3Exception e)
        {

            // Errors are logged and not rethrown, so callers can't tell from the returned task
            // whether the file was written.
            Debug.Log(string.Format("Error encountered ***. Message:'{0}' when reading object", e.Message));
        }

        catch (Exception e)
        {

            Debug.Log(string.Format("Unknown encountered on server. Message:'{0}' when reading object", e.Message));
        }
    }



    /// <summary>
    /// errMeg is never set in this class; callers get only the success flag.
    /// </summary>
    public class CommonResult
    {
        public bool success;
        public string errMeg;
    }


    /// <summary>
    /// Registers uploaded file names with their role types for an avatar; success means the server
    /// answered code 0.
    /// </summary>
    public async Task<CommonResult> SaveResourceAsync(List<string> fileNames, List<string> roleTypes, ulong avataId)
    {
        JArray array = new JArray();

        // Pairs fileNames[i] with roleTypes[i], so roleTypes needs at least as many entries as
        // fileNames; an empty fileNames sends an empty resource_list.
        for (int i = 0; i < fileNames.Count; i++)
        {
            array.Add(new JObject
            {
                new JProperty("file_name", fileNames[i]),
                new JProperty("role_type", roleTypes[i]),
            });
        }


        var content = new JObject
        {
            new JProperty("avatar_guid", avataId),
            new JProperty("resource_list", array),
        };


        using (UnityWebRequest request = new UnityWebRequest(configSetting.ServerAddress + SaveResource))
        {
            request.method = UnityWebRequest.kHttpVerbPOST;
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
            request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);
            request.downloadHandler = new DownloadHandlerBuffer();
            var opt = request.SendWebRequest();
            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {
                var result = JsonConvert.DeserializeObject(www.downloadHandler.text);

                if (int.Parse((result as JContainer)["code"].ToString()) == 0)
                {
                    return new CommonResult
                    {
                        success = true
                    };

                }
                else
                {
                    LogSDK.Log.log(string.Format("request:{0} have error:{1}", SaveResource, (result as JContainer)["message"].ToString()));
                    return new CommonResult
                    {
                        success = false,
                    };

                }

            }
            else
            {
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", SaveResource, request.error));
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", SaveResource, request.downloadHandler.text));

                return new CommonResult
                {
                    success = false,
                };
            }
        }
    }



    /// <summary>
    /// Posts the cover image as a multipart form and reports success only when the server answers
    /// code 0.
    /// </summary>
    public async Task<CommonResult> UploadAvatarCover(byte[] coverData, string coverName, ulong avatarId)
    {
        WWWForm form = new WWWForm();
        // The file field is named coverName plus ".png", whatever format the bytes are in;
        // avatar_guid goes as a text field.
        form.AddBinaryData("file", coverData, coverName + ".png");
        form.AddField("avatar_guid", avatarId.ToString());

        // UnityWebRequest.Post with a WWWForm builds the multipart body and its content type, so
        // only the download handler and auth header are added.
        using (UnityWebRequest request = UnityWebRequest.Post(configSetting.ServerAddress + AvatarCover, form))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader(TOKEN_HEADER_KEY, SecretKey);
            var opt = request.SendWebRequest();

            while (!opt.isDone)
            {
                await Task.Yield();
            }

            var www = opt.webRequest;
            if (www.result == UnityWebRequest.Result.Success)
            {

                var result = JsonConvert.DeserializeObject(www.downloadHandler.text);

                if (int.Parse((result as JContainer)["code"].ToString()) == 0)
                {
                    return new CommonResult
                    {
                        success = true
                    };

                }
                else
                {
                    LogSDK.Log.warning(string.Format("request:{0} have error:{1}", AvatarCover, (result as JContainer)["message"].ToString()));
                    return new CommonResult
                    {
                        success = false,
                    };

                }
            }
            else
            {
                LogSDK.Log.warning(string.Format("request:{0} have error:{1}", AvatarCover, request.error));

                return new CommonResult
                {
                    success = false,
                };
            }

        }
    }






}
