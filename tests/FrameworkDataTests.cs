/*
 * Round-trips values through BinSerializer, checks that damaged buffers give null with a logged
 * error, and loads IAPManager and IAPItemRsc from JSON written to a temporary resource folder.
 * IAPManager keeps its catalogue, state and strong unit value in static members, so each IAP test
 * starts with Catalogue.Clear and detaches its handlers before returning. UseResources replaces
 * the whole folder on every call, so a test sees only the files it passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenlara;

public class FrameworkDataTests : EngineTest
{
    [Fact]
    public void BinSerializerRoundTripsEveryTypeItStores()
    {
        // One entry per stored type, with a null value, null and empty list elements, a nested
        // dictionary, a SaveChunk, and unsigned values too large for the signed type of the same
        // size.
        var data = new Dictionary<string, object>
        {
            { "byte", (byte)200 }, { "short", (short)-1234 }, { "ushort", (ushort)60000 }, { "int", -123456789 },
            { "uint", 4000000000u }, { "long", -1234567890123L }, { "ulong", 18000000000000000000UL },
            { "float", 1.5f }, { "double", -2.25 }, { "bool", true }, { "string", "Grand-mère" }, { "null", null },
            { "ints", new List<int> { 1, -2 } }, { "uints", new List<uint> { 3u } }, { "longs", new List<long> { 1L << 40 } },
            { "floats", new List<float> { 0.5f } }, { "doubles", new List<double> { 0.25 } },
            { "bools", new List<bool> { true, false } }, { "strings", new List<string> { "a", "" } },
            { "objects", new List<object> { 1, "x", null } },
            { "dict", new Dictionary<string, object> { { "inner", new List<object> { 2L, 3.5f } } } },
            { "v2", new Vector2(1, 2) }, { "v3", new Vector3(1, 2, 3) }, { "v4", new Vector4(1, 2, 3, 4) },
            { "quat", new Quaternion(0.1f, 0.2f, 0.3f, 0.4f) }, { "chunk", new SaveChunk { { "level", 3 } } }
        };

        var back = (Dictionary<string, object>)BinSerializer.Deserialize(BinSerializer.Serialize(data));

        // Keys are compared as ordered sequences, so the round trip must also keep insertion
        // order.
        Assert.Equal(data.Keys, back.Keys);
        foreach (var pair in data)
        {
            Assert.Equal(pair.Value, back[pair.Key]);
            // The SaveChunk only has to come back equal; every other entry must keep its exact
            // type, so (byte)200 coming back as an int would fail.
            if (pair.Key != "chunk")
            {
                Assert.Equal(pair.Value?.GetType(), back[pair.Key]?.GetType());
            }
        }
    }

    [Theory]
    [InlineData("header")]
    [InlineData("version")]
    [InlineData("truncated value")]
    [InlineData("truncated string")]
    [InlineData("deep nesting")]
    public void BinSerializerGivesNullForABadBuffer(string fault)
    {
        // Only "truncated string" starts with "truncated s", so it damages a serialized string;
        // every other case damages a serialized int.
        byte[] buffer = BinSerializer.Serialize(fault.StartsWith("truncated s") ? (object)"hello" : 123456);
        switch (fault)
        {
            case "header": buffer[0] = (byte)'X'; break;
            case "version": buffer[3] = 2; break;
            case "deep nesting":
                // Keeps the first four bytes of a valid buffer and appends this ten-byte block
                // 200000 times, two million bytes in all, as the deep-nesting input.
                byte[] list = { 8, 0, 0, 0, 0, 254, 1, 0, 0, 0 };
                buffer = buffer.Take(4).Concat(Enumerable.Repeat(list, 200000).SelectMany(b => b)).ToArray();
                break;
            // Both truncated cases drop the last byte, cutting the value short.
            default: Array.Resize(ref buffer, buffer.Length - 1); break;
        }

        // Every fault must give null rather than throw, and leave an error with this prefix in the
        // log.
        Assert.Null(BinSerializer.Deserialize(buffer));
        Assert.Contains(EngineHost.Logs, l => l.StartsWith("Error: [BinarySerializer] Invalid"));
    }

    [Fact]
    public void IAPManagerLoadsTheCatalogueThenFailsOnTheDisabledPlatform()
    {
        Catalogue.Clear();
        var inits = new List<bool>();
        int purchases = 0;
        Action<bool> onInit = ok => inits.Add(ok);
        Action<IAPItemRsc, IAPManager.EPurchaseResult> onPurchase = (item, result) => purchases++;
        // These are static events; the finally block detaches them so later tests are not called
        // back.
        IAPManager.initHandler += onInit;
        IAPManager.purchaseHandler += onPurchase;
        try
        {
            IAPManager manager = IAPManager.CreateInstance();
            manager.Ready();
            // Ready runs twice, yet inits must hold a single false, so the second call raises no
            // further init callback.
            manager.Ready();
            IAPItemRsc paywall = IAPManager.FindItem("paywall");
            // Buy and Restore run while the state is ERROR and must raise no purchase callback, so
            // purchases stays 0.
            manager.Buy(paywall);
            manager.Restore();

            Assert.Same(paywall, Assert.Single(IAPManager.iapItems));
            Assert.Equal(IAPItemRsc.EItemType.UNIQUE, paywall.ItemType);
            Assert.Equal("com.zenlara.lpcr.paywall", paywall.MarketUID);
            Assert.Equal(2.99f, paywall.Price);
            // The only item is UNIQUE, so no strong pack sets a unit value and it stays 0.
            Assert.Equal(0f, IAPManager.StrongUnitValue);
            Assert.Equal(IAPManager.EState.ERROR, IAPManager.state);
            Assert.Equal(new[] { false }, inits);
            Assert.Equal(0, purchases);
        }
        finally
        {
            IAPManager.initHandler -= onInit;
            IAPManager.purchaseHandler -= onPurchase;
        }
    }

    [Fact]
    public void IAPManagerTakesTheStrongUnitValueFromTheSmallestPaidStrongPack()
    {
        Catalogue.Clear();
        UseResources(("IAP/1.json", "{'uid':'strong_big','type':'consumable','value':120,'price':9.99,'google':'g1'}"),
            ("IAP/2.json", "{'uid':'strong_small','type':'consumable','value':10,'price':0.5,'google':'g2'}"),
            ("IAP/3.json", "{'uid':'strong_free','type':'consumable','value':5,'google':'g3'}"),
            ("IAP/4.json", "{'uid':'gems','type':'consumable','value':1,'price':1,'google':'g4'}"));
        try
        {
            IAPManager.CreateInstance().Ready();

            Assert.Equal(4, IAPManager.iapItems.Length);
            // 20 is 10 / 0.5 from strong_small, the cheapest paid strong pack; strong_big would
            // give about 12.01, and strong_free has no price to divide by.
            Assert.Equal(20f, IAPManager.StrongUnitValue);
        }
        finally
        {
            Catalogue.Clear();
        }
    }

    [Fact]
    public void IAPManagerWithNoCatalogueFailsAndBuyRefusesOffers()
    {
        Catalogue.Clear();
        // Nothing lies under IAP/, so loading finds no item resources and init reports false.
        UseResources(("Other/offer.json", "{'uid':'pack','type':'offer','price':1}"));
        bool? init = null;
        Action<bool> onInit = ok => init = ok;
        IAPManager.initHandler += onInit;
        try
        {
            IAPManager.CreateInstance().Ready();
            // Forcing READY lets Buy pass the state check and reach the item-type check, which
            // refuses the OFFER item with the logged error.
            IAPManager.state = IAPManager.EState.READY;
            IAPManager.CreateInstance().Buy(new IAPItemRsc(Resources.Load<TextAsset>("Other/offer")));

            Assert.False(init);
            Assert.Contains("Error: [IAPManager] No IAP Item resources found", EngineHost.Logs);
            Assert.Contains("Error: [IAPManager] IAP Item pack can't be purchased", EngineHost.Logs);
        }
        finally
        {
            IAPManager.initHandler -= onInit;
            Catalogue.Clear();
        }
    }

    /// <summary>
    /// Rows in order: a missing uid, a missing type and an unknown type all give INVALID with no
    /// market id or price; type matching ignores case; with both ids the google one is expected, an
    /// empty google id falls back to ios, no ids fall back to the uid, and an OFFER gets no market
    /// id; a missing price reads as 0.
    /// </summary>
    [Theory]
    [InlineData("{'type':'unique','price':1,'google':'g'}", IAPItemRsc.EItemType.INVALID, "", "", 0f)]
    [InlineData("{'uid':'a','price':1,'google':'g'}", IAPItemRsc.EItemType.INVALID, "a", "", 0f)]
    [InlineData("{'uid':'a','type':'gift','price':1,'google':'g'}", IAPItemRsc.EItemType.INVALID, "a", "", 0f)]
    [InlineData("{'uid':'a','type':'Consumable','google':'g','ios':'i'}", IAPItemRsc.EItemType.CONSUMABLE, "a", "g", 0f)]
    [InlineData("{'uid':'a','type':'unique','price':2,'google':'','ios':'i'}", IAPItemRsc.EItemType.UNIQUE, "a", "i", 2f)]
    [InlineData("{'uid':'a','type':'unique','price':2}", IAPItemRsc.EItemType.UNIQUE, "a", "a", 2f)]
    [InlineData("{'uid':'a','type':'OFFER','price':2}", IAPItemRsc.EItemType.OFFER, "a", "", 2f)]
    public void IAPItemRscParsesItsResource(string json, IAPItemRsc.EItemType type, string uid, string market, float price)
    {
        UseResources(("IAP/item.json", json));

        var item = new IAPItemRsc(Resources.Load<TextAsset>("IAP/item"));

        Assert.Equal(type, item.ItemType);
        Assert.Equal(uid, item.UID);
        Assert.Equal(market, item.MarketUID);
        Assert.Equal(price, item.Price);
    }

    // Points Resources at a new folder holding the given files (single quotes written as double).
    static void UseResources(params (string Name, string Text)[] files)
    {
        string root = Path.Combine(Path.GetTempPath(), "framework-resources");
        // The folder name is fixed, so it is deleted first; otherwise files from an earlier test
        // would still be found.
        if (Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }
        foreach (var file in files)
        {
            // Names such as "IAP/1.json" need their subfolder made before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file.Name)));
            File.WriteAllText(Path.Combine(root, file.Name), file.Text.Replace('\'', '"'));
        }
        EngineHost.Reset(root);
    }

    // The catalogue and state are static: each test starts from none loaded, and leaves none of its own.
    class Catalogue : IAPManager
    {
        /// <summary>
        /// Deriving from IAPManager gives this method access to the static catalogue, unit value
        /// and state it resets.
        /// </summary>
        public static void Clear()
        {
            m_IAPResources = null;
            StrongUnitValue = 0f;
            state = EState.INVALID;
        }
    }
}
