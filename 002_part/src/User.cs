/// <summary>
/// Holds plain data records for an avatar, a user, an uploaded file entry, and a set of storage
/// credentials with a bucket and directory. They are declared as public fields with no behavior.
/// FIles overrides ToString to give a readable multi-line dump.
/// </summary>
public class AvatarInfo
{
    public ulong guid;
    public string name;
    public string introduce;
    public string image_url;
    public long create_time;

    public string status;

}

public class User
{
    public string name;
    public string image_url;
    public int lastUploadTimes;
}

public class FIles
{
    public int id;
    public string file_name;
    public string file_type;
    public string file_url;
    public long create_time;
    public override string ToString()
    {
        // The dump leaves out create_time and lists file_url before file_type, with each field on
        // its own line.
        return string.Format("id:{0}\r\nfile_name:{1}\r\nfile_url:{2}\r\nfile_type:{3}"
            , this.id, this.file_name, this.file_url, this.file_type);
    }
}

public class S3Credentials
{
    public string accessKey;
    public long expire;
    public int remainingTimes;
    public string secret;
    public string token;
    public string bucket;
    public string dir;
}
