namespace BelnoFen.Launcher.Core.MasterServer.DTO
{
   using System.Runtime.Serialization;

   /// <summary>
   /// Ok is the only success value; every other value is a reason for refusal.
   /// </summary>
   [DataContract]
   public enum MasterTokenCheckResult
   {
      Ok = 0,
      PasswordIncorrect = 1,
      AccountBlocked = 2,
      AccountNotActivated = 3,
      UnknownGame = 4,
      GameNotOwn = 5,
      UsernameNotSelected = 6,
      WrongMachineKey = 7,
      Unknown = 8
   }
}
