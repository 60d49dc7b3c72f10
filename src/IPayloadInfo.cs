/// <summary>
/// Reports a payload's byte array together with a count and a total size.
/// </summary>
internal interface IPayloadInfo
{
   int GetCount();

   byte[] GetPayload();

   long GetTotalSize();
}
