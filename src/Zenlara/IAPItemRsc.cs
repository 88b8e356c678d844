/*
 * Builds a store item from a JSON text resource: the constructor deserializes the text and passes
 * the resulting dictionary to ParseRsc, which fills the public fields in order. Parsing stops at
 * the first missing uid or unrecognised type. ItemType is then INVALID and every later field keeps
 * its default. Subclasses can override ParseRsc to read more keys.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenlara
{
    public class IAPItemRsc
    {
        public enum EItemType
        {
            /// <summary>
            /// Being the first member, this is also the default value, so an item that was never
            /// parsed reads as INVALID.
            /// </summary>
            INVALID,
            CONSUMABLE,
            UNIQUE,
            OFFER,
            SUBSCRIPTION
        };

        public EItemType ItemType;
        public string UID = string.Empty;
        public string MarketUID = string.Empty;
        public string MarketPrice = string.Empty;

        public int Value;

        public float Price;
        
        public IAPItemRsc( TextAsset _Rsc )
        {
            // The JSON root has to be an object so that the cast yields a dictionary for ParseRsc.
            Dictionary< string, object > rsc = MiniJSON.Json.Deserialize( _Rsc.text ) as Dictionary< string, object >;
            ParseRsc( rsc );            
        }

        protected virtual void ParseRsc( Dictionary< string, object > _Data )
        {
            object obj;

            if( _Data.TryGetValue( "uid", out obj ) )
            {
                UID = System.Convert.ToString( obj );
            }
            else
            {
                Debug.LogError( "Missing IAP UID!" );
                ItemType = EItemType.INVALID;
                return;
            }

            if( _Data.TryGetValue( "type", out obj ) )
            {
                // Lower-casing makes the match case-insensitive, so "Offer" and "OFFER" both map
                // to OFFER.
                string type = System.Convert.ToString( obj ).ToLower();

                if( type == "consumable" )
                {
                    ItemType = EItemType.CONSUMABLE;
                }
                else if( type == "unique" )
                {
                    ItemType = EItemType.UNIQUE;
                }
                else if( type == "offer" )
                {
                    ItemType = EItemType.OFFER;
                }
                else
                {
                    Debug.LogError( "Unknown store item type: " + type );
                    ItemType = EItemType.INVALID;
                    return;
                }
            }
            else
            {
                Debug.LogError( "Missing store item type!" );
                ItemType = EItemType.INVALID;
                return;
            }

            if( _Data.TryGetValue( "value", out obj ) )
            {
                Value = System.Convert.ToInt32( obj );
            }
            else
            {
                Value = 0;
            }

            if( _Data.TryGetValue( "price", out obj ) )
            {            
                Price = System.Convert.ToSingle( obj );
            }
            else
            {
                // A missing price only raises a warning, unlike a missing uid or type, so parsing
                // continues with a price of 0.
                Debug.LogWarning( "Store item " + UID + " has no price" );
                Price = 0f;
            }

            // An empty "google" value counts as absent. For example, {"uid":"gems","ios":"x"}
            // gives "x". With neither key, a consumable falls back to "gems", while an offer keeps
            // an empty id.
            MarketUID = string.Empty;

            string uidIOS = string.Empty;
            
            if( _Data.TryGetValue( "ios", out obj ) )
            {
                uidIOS = System.Convert.ToString( obj );
            }

            if( _Data.TryGetValue( "google", out obj ) )
            {
                MarketUID = System.Convert.ToString( obj );
            }

            if( string.IsNullOrEmpty( MarketUID ) )
            {
                MarketUID = uidIOS;
            }

            if( string.IsNullOrEmpty( MarketUID ) && ItemType != EItemType.OFFER )
            {
                Debug.LogError( "Missing store uid for item " + UID );
                MarketUID = UID;
            }
        }
    }
}
