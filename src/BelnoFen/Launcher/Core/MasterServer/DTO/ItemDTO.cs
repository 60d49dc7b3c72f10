/*
 * Data contract for an item listing: text fields, an icon URL, a purchase flag, edition data, and
 * separate stable and experimental versions and file ids. The KnownType attribute lets the
 * serializer carry a GameDTO wherever an ItemDTO is declared.
 */
namespace BelnoFen.Launcher.Core.MasterServer.DTO
{
   using System.Runtime.Serialization;

   [KnownType(typeof(GameDTO))]
   [DataContract]
   public class ItemDTO
   {
      #region Public Properties

      [DataMember]
      public string Description { get; set; }

      [DataMember]
      public int Id { get; set; }

      [DataMember]
      public string ImageIconUrl { get; set; }

      [DataMember]
      public bool IsPurchased { get; set; }

      [DataMember]
      public int ItemEditionId { get; set; }

      [DataMember]
      public string ItemEditionTitle { get; set; }

      /// <summary>
      /// Nullable, so an item may carry no experimental file id; the stable id below works the same
      /// way.
      /// </summary>
      [DataMember]
      public int? ItemFileExperimentalId { get; set; }

      [DataMember]
      public int? ItemFileStableId { get; set; }

      [DataMember]
      public string ItemStringId { get; set; }

      [DataMember]
      public string Title { get; set; }

      [DataMember]
      public string VersionExperimental { get; set; }

      [DataMember]
      public string VersionStable { get; set; }

      #endregion
   }
}
