/*
 * Data-contract enum of token check outcomes: Ok, password and account failures, game ownership
 * problems, machine key mismatch, and a catch-all Unknown.
 */
namespace BelnoFen.Launcher.Core.MasterServer.DTO
{
   using System.Runtime.Serialization;

   [DataContract]
   public enum MasterTokenCheckResult
   {
      [EnumMember] Ok = 0,
      [EnumMember] PasswordIncorrect = 1,
      [EnumMember] AccountBlocked = 2,
      [EnumMember] AccountNotActivated = 3,
      [EnumMember] UnknownGame = 4,
      [EnumMember] GameNotOwn = 5,
      [EnumMember] UsernameNotSelected = 6,
      [EnumMember] WrongMachineKey = 7,
      [EnumMember] Unknown = 8
   }
}
