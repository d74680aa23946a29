using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Every product and item on sale, and per application the ones it sells. Field numbers below are
/// the protobuf wire tags; keep them stable.
/// </summary>
[ProtoContract]
[XmlType("InAppBilling")]
public class XmlInAppBilling : XmlSection
{
	[ProtoMember(1)]
	[XmlArray("Apps"), XmlArrayItem("App")]
	public List<XmlIabApp> Apps = new List<XmlIabApp>();
	[ProtoMember(2)]
	[XmlArray("Products"), XmlArrayItem("Product", typeof(XmlInAppProduct)), XmlArrayItem("Voucher", typeof(XmlInAppVoucher))]
	public List<XmlInAppProduct> Products = new List<XmlInAppProduct>();
	[ProtoMember(3)]
	[XmlArray("Items"), XmlArrayItem("Item")]
	public List<XmlInAppItem> Items = new List<XmlInAppItem>();

	/// <summary>
	/// The products the app sells, in the order of its refs; empty for an unknown app.
	/// </summary>
	public List<XmlInAppProduct> GetProductsForApplication(string appId)
	{
		XmlIabApp app = FindApp(appId);
		if (app == null || app.ProductRefs == null)
		{
			return new List<XmlInAppProduct>();
		}
		return app.ProductRefs.Select(r => Products.Find(p => p.Id == r.Id)).Where(p => p != null).ToList();
	}

	/// <summary>
	/// The items the app sells, in the order of its refs; empty for an unknown app.
	/// </summary>
	public List<XmlInAppItem> GetItemsForApplication(string appId)
	{
		XmlIabApp app = FindApp(appId);
		if (app == null || app.ItemRefs == null)
		{
			return new List<XmlInAppItem>();
		}
		return app.ItemRefs.Select(r => Items.Find(i => i.Id == r.Id)).Where(i => i != null).ToList();
	}

	/// <summary>
	/// The chain of items the given item requires, first required first, without the item itself.
	/// For level 4 requiring 3 requiring 2: [2, 3].
	/// </summary>
	public List<XmlInAppItem> GetRequiredItems(XmlInAppItem item)
	{
		List<XmlInAppItem> required = new List<XmlInAppItem>();
		XmlInAppItem current = item;
		while (current != null && !string.IsNullOrEmpty(current.Requires))
		{
			string id = current.Requires;
			current = Items.Find(i => i.Id == id);
			// A missing or circular reference ends the chain.
			if (current == null || current == item || required.Contains(current))
			{
				break;
			}
			required.Insert(0, current);
		}
		return required;
	}

	private XmlIabApp FindApp(string appId)
	{
		return Apps.Find(a => a.Id == appId);
	}
}
