/*
 * Callback contract for receiving a token string once a notification service has one.
 */
using UnityEngine;

public interface INotificationListener
{
    void OnTokenReady( string _Token );
}
