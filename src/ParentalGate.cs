using UnityEngine;

// The gate shown before a parent-only action; ParentalGateUnlockedEvent lets that action go on.
// This code has no challenge for it, so nothing here raises the event.
public class ParentalGate : MonoBehaviour
{
    public delegate void ParentalGateUnlockedHandler();

    public event ParentalGateUnlockedHandler ParentalGateUnlockedEvent;

    // Called before the gate is shown; with no challenge there is no state to reset.
    public void Init()
    {
    }
}
