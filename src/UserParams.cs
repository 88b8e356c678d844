/*
 * Attaches a free-form, string-keyed dictionary of values to a game object.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserParams : MonoBehaviour
{
    public Dictionary<string, object> Params = new Dictionary<string, object>();
}
