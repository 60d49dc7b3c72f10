/*
 * A serializable item record that adds the id of a parent item. The id is an int, so it is 0 until
 * one is set.
 */
namespace BelnoFen.Launcher.Core.MasterServer.DTO {
    using System.Runtime.Serialization;

    [DataContract]
    public class DlcDTO : ItemDTO {
        [DataMember]
        public int ParentItemId {
            get {
                return parentItemId;
            }

            set {
                parentItemId = value;
            }
        }

        private int parentItemId;
    }
}
