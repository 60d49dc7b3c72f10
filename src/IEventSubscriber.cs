using System;

/// <summary>
/// Subscribe and Unsubscribe both take the same Action type.
/// </summary>
internal interface IEventSubscriber
{
   void Subscribe(Action handler);

   void Unsubscribe(Action handler);
}
