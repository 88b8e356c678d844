using System;

using UnityEngine;

namespace Zenlara
{
public class IAPManager : MonoBehaviour
{
    //------------------------------------------------------------------------//
    // STATIC                                                                 //
    //------------------------------------------------------------------------//
    // Value for 1 USD worth of virtual currency of premium items
    public static float StrongUnitValue = 0f;

    // Current state
    public static EState state = EState.INVALID;

    // List of existing IAP resources, in order of display
    protected static IAPItemRsc[] m_IAPResources = null;
    public static IAPItemRsc[] iapItems { get { return m_IAPResources; } }

    // Find an IAP item by UID
    public static IAPItemRsc FindItem(string _UID)
    {
        if(m_IAPResources == null) { return null; }
        foreach(IAPItemRsc _Item in m_IAPResources)
        {
            if(_Item.UID == _UID) { return _Item; }
        }
        return null;
    }

    // Events
    public static event Action<bool> initHandler = null;
    public static event Action<IAPItemRsc, EPurchaseResult> purchaseHandler = null;

    //------------------------------------------------------------------------//
    // ATTRIBUTES                                                             //
    //------------------------------------------------------------------------//
    // Instance handling
    protected static IAPManager m_Instance = null;
    protected static object m_InstanceLock = new object();

    // Class tag for logging
    private const string _TAG = "[IAPManager] ";

    // Creates/gets the singleton instance. If an instance already exists do nothing.
    public static IAPManager CreateInstance()
    {
        lock(m_InstanceLock)
        {
            // If the instance reference is not already set, then check if an instance of the class already exists in the scene by checking all the existing instances of the class
            if(m_Instance == null)
            {
                IAPManager[] targetInstances = FindObjectsOfType<IAPManager>();
                if(targetInstances.Length > 0)
                {
                    // Set the singleton reference to the first instance in the array
                    m_Instance = targetInstances[0];
                }
                else
                {
                    // Create a new game object with a new instance of the class.
                    GameObject singletonObject = new GameObject("IAPManager");
                    m_Instance = singletonObject.AddComponent<IAPManager>();
                    DontDestroyOnLoad(singletonObject);
                }
            }
        }
        return m_Instance;
    }

    //------------------------------------------------------------------------//
    // PUBLIC                                                                 //
    //------------------------------------------------------------------------//
    // Initialize the lib
    public virtual void Ready()
    {
        if(state != EState.INVALID) { return; }
        state = EState.INITIALIZING;

        // Load IAP items resources
        if(m_IAPResources == null)
        {
            TextAsset[] _Sources = Resources.LoadAll<TextAsset>("IAP");
            if(_Sources.Length > 0)
            {
                // Sort the items by order of display
                int _LowestValue = int.MaxValue;
                m_IAPResources = new IAPItemRsc[_Sources.Length];
                for(uint i = 0; i < _Sources.Length; i++)
                {
                    m_IAPResources[i] = new IAPItemRsc(_Sources[i]);

                    // Check if it's a strong unit item
                    if(m_IAPResources[i].UID.Contains("strong") &&
                       m_IAPResources[i].Value > 0 &&
                       m_IAPResources[i].Value < _LowestValue &&
                       m_IAPResources[i].Price > 0)
                    {
                        // Find the lowest amount of strong units - it has to be an USD worth item.
                        StrongUnitValue = (float)m_IAPResources[i].Value / m_IAPResources[i].Price;
                        _LowestValue = m_IAPResources[i].Value;
                    }
                }
            }
            else
            {
                Debug.LogError(_TAG + "No IAP Item resources found");
                OnInitialized(false);
                return;
            }
        }

		// Only init the lib, no purchases available right now
		Debug.LogWarning(_TAG + "Platform not implemented / disabled");
		OnInitialized(false);
	}

	// Buy an item
	public virtual void Buy(IAPItemRsc _Rsc)
    {
        if(state != EState.READY) { return; }
        if(_Rsc.ItemType == IAPItemRsc.EItemType.SUBSCRIPTION || _Rsc.ItemType == IAPItemRsc.EItemType.OFFER)
        {
            Debug.LogError(_TAG +  "IAP Item " + _Rsc.UID + " can't be purchased");
            return;
        }
    }

    public virtual void Restore()
    {
        if(state != EState.READY) { return; }
    }
    
    //------------------------------------------------------------------------//
    // INTERNAL                                                               //
    //------------------------------------------------------------------------//
    // Initialization callbacks
    protected virtual void OnInitialized(bool _Success)
    {
        if(_Success)
        {
            // Init succeeded
            state = EState.READY;
        }
        else
        {
            // Init failed
            state = EState.ERROR;
        }

        // Notify
        if(initHandler != null) { initHandler(_Success); }
    }

    // Called when buying an IAP item
    protected virtual bool OnPurchased(IAPItemRsc _Item, EPurchaseResult _Result)
    {
        // Notify
        if(purchaseHandler != null) { purchaseHandler(_Item, _Result); }
        return true;
    }

    // Singleton instance
    public static IAPManager instance
    {
        get
        {
            lock(m_InstanceLock) { return m_Instance; }
        }
    }

    // Called on object kill. Clear singleton
    protected virtual void OnDestroy()
    {
        lock(m_InstanceLock) { if(m_Instance == this) { m_Instance = null; } }
    }

    // Called before Start(). Keep the object alive across scenes.
    protected virtual void Awake()
    {
        if(m_Instance == null)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    //------------------------------------------------------------------------//
    // ENUMS                                                                  //
    //------------------------------------------------------------------------//
    // State
    public enum EState
    {
        INVALID = 0,
        INITIALIZING,
        READY,
        ERROR
    }

    // Purchase result
    public enum EPurchaseResult
    {
        SUCCESS = 0,
        CANCELED,
        PAYMENT_FAILED,
        STORE_FAILED
    }
}
}
