/*
 * Data-contract item that adds a serialized game key to the inherited item fields.
 */
namespace BelnoFen.Launcher.Core.MasterServer.DTO
{
   using System.Runtime.Serialization;

   [DataContract]
   public class GameDTO : ItemDTO
   {
      [DataMember]
      public string GameKey
      {
         get;
         set;
      }
   }
}
