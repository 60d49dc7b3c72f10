/// <summary>
/// Anything with a Flush operation; typed cursors inherit this contract.
/// </summary>
internal interface IFlushable
{
   void Flush();
}
