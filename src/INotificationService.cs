/*
 * Contract for a notification service that is started with a listener and later stopped.
 */
using UnityEngine;

public interface INotificationService
{
    void Start( INotificationListener _Listener );
    void Stop();
}
