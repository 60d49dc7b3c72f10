/*
 * Serializable pair of a token check outcome and a serialized token string, both set by the
 * constructor; chaining this() initializes every field first, so the auto-properties can be
 * assigned inside a struct constructor.
 */
namespace BelnoFen.Launcher.Core.MasterServer.DTO
{
   using System.Runtime.Serialization;

   [DataContract]
   public struct GetMasterTokenResult
   {
      public GetMasterTokenResult(
         MasterTokenCheckResult checkResult,
         string masterTokenSerialized)
         : this()
      {
         this.CheckResult = checkResult;
         this.MasterTokenSerialized = masterTokenSerialized;
      }

      [DataMember]
      public MasterTokenCheckResult CheckResult { get; set; }
      [DataMember]
      public string MasterTokenSerialized { get; set; }
   }
}
