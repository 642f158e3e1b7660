using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
	/// <summary>
	/// Asset package data.
	/// </summary>
	public class PackageData : ICloneable
	{
		/// <summary>
		/// Gets or sets the folder name.
		/// </summary>
		/// <value>The folder name.</value>
		public virtual string FolderName { get; set; }
		/// <summary>
		/// Gets or sets the asset.
		/// </summary>
		/// <value>The asset.</value>
		public virtual AssetData Asset { get; set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="Impression.Persistence.PackageData"/> class, indicating
		/// what is attached to a content database control and how it should be
		/// treated.
		/// </summary>
		/// <param name="folderName">Folder name for a folder asset
		/// link.</param>
		/// <param name="asset">Asset.</param>
		public PackageData(string folderName = "", AssetData asset = null)
		{
			if (asset == null) { this.Asset = new AssetData(); }
			else { this.Asset = asset; }
			this.FolderName = folderName;
		}

		public static PackageData FromXml(XmlElement value)
		{
			string folderName = "";
			AssetData asset = null;
			try
			{
				folderName = value.GetAttribute("folderName");
				asset = AssetData.FromXml(GenericMethods.GetChildElement(value, "assetProp"));
			}
			catch { }

			return new PackageData(folderName, asset);
		}

		public virtual object Clone()
		{
			return new PackageData(this.FolderName, this.Asset.Clone() as AssetData);
		}

		public virtual JObject ToJson()
		{
			return new JObject
			{
				["folderName"] = FolderName ?? "",
				["asset"] = (Asset != null ? Asset.ToJson() : new JObject())
			};
		}
		public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None) { return ToJson().ToString(formatting); }

		public static PackageData FromJson(JObject obj)
		{
			if (obj == null) { return new PackageData(); }
			string folderName = obj.Value<string>("folderName");
			if (folderName == null) { folderName = ""; }

			AssetData asset = AssetData.FromJson(obj["asset"] as JObject);
			return new PackageData(folderName, asset);
		}
		public static PackageData FromJson(string json)
		{
			if (String.IsNullOrEmpty(json)) { return new PackageData(); }
			return FromJson(JObject.Parse(json));
		}
	}
}
