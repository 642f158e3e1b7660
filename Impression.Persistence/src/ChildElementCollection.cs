/*
 * Keeps an ordered, named list of ChildElement objects that can be reordered in place and
 * serialized as a <cec> XML element or as a JSON object with a children array. Every move goes
 * through MoveTo, which steps the element toward its target one adjacent swap at a time, so the
 * other elements keep their relative order. A deep clone clones each element and keeps its ID,
 * while a shallow clone shares the same element instances.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
	public class ChildElementCollection : List<ChildElement>, ICloneable
	{
		public ChildElementCollection(string name = "children")
			: base()
		{
			this.Name = name;
		}

		public virtual string Name
		{
			get;
			set;
		}

		public virtual int Length
		{
			get { return this.Count; }
		}

		/// <summary>
		/// On the first element the target index is -1, so MoveTo throws
		/// ArgumentOutOfRangeException. An element that is not in the list fails MoveTo's
		/// membership check first.
		/// </summary>
		public virtual void MovePrevious(ChildElement ce)
		{
			this.MoveTo(ce, (this.IndexOf(ce) - 1));
		}

		/// <summary>
		/// On the last element the target index equals Length, so MoveTo throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public virtual void MoveNext(ChildElement ce)
		{
			this.MoveTo(ce, (this.IndexOf(ce) + 1));
		}

		public virtual void MoveFirst(ChildElement ce)
		{
			this.MoveTo(ce, 0);
		}

		public virtual void MoveLast(ChildElement ce)
		{
			this.MoveTo(ce, (this.Length - 1));
		}

		/// <summary>
		/// A null element is ignored, and membership is checked before the range. For example, with
		/// [A,B,C,D] and MoveTo(D,1): Swap(3,2) gives [A,B,D,C], then Swap(2,1) gives [A,D,B,C].
		/// IndexOf is read again on each pass, so each loop stops once the element reaches
		/// destinationIndex.
		/// </summary>
		public virtual void MoveTo(ChildElement ce, int destinationIndex)
		{
			if (ce == null)
				return;

			if (this.IndexOf(ce) == -1)
				throw new ArgumentException("Element is not a member of this collection.");

			if (destinationIndex < 0)
				throw new ArgumentOutOfRangeException("DestinationIndex cannot be < 0");

			if (destinationIndex >= this.Length)
				throw new ArgumentOutOfRangeException("DestinationIndex cannot be >= length");

			int currentIndex = 0;

			while (this.IndexOf(ce) > destinationIndex)
			{
				currentIndex = this.IndexOf(ce);
				this.Swap(currentIndex, currentIndex - 1);
			}

			while (this.IndexOf(ce) < destinationIndex)
			{
				currentIndex = this.IndexOf(ce);
				this.Swap(currentIndex, currentIndex + 1);
			}
		}

		/// <summary>
		/// Returns without swapping when the indexes are equal, when sourceIndex is outside the
		/// list, or when destinationIndex is negative or above Length. MoveTo only calls it with
		/// adjacent indexes that are both in range.
		/// </summary>
		protected virtual void Swap(int sourceIndex, int destinationIndex)
		{
			if (sourceIndex < 0) return;
			if (sourceIndex >= this.Length) return;

			if (destinationIndex < 0) return;
			if (destinationIndex > this.Length) return;

			if (sourceIndex == destinationIndex) return;

			ChildElement temp = this[destinationIndex];
			this[destinationIndex] = this[sourceIndex];
			this[sourceIndex] = temp;
		}

		public virtual object Clone()
		{
			return this.Clone(true);
		}

		public virtual object Clone(bool deep)
		{
			// The clone keeps this collection's Name. When deep is false, both lists hold the same
			// ChildElement objects, so a change to an element shows in both.
			ChildElementCollection clone = new ChildElementCollection(this.Name);
			for (int i = 0; i < this.Length; i++)
			{
				if (deep)
				{
					clone.Add((ChildElement)this[i].Clone());
				}
				else
				{
					clone.Add(this[i]);
				}
			}
			return clone;
		}

		public static ChildElementCollection FromXml(string value)
		{
			if (string.IsNullOrEmpty(value))
				return new ChildElementCollection("children");

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(value);

			return FromXml(doc.DocumentElement);
		}

		public static ChildElementCollection FromXml(XmlElement value)
		{
			if (value == null)
				return new ChildElementCollection("children");

			if (value.Name != "cec")
				throw new ArgumentException("Value is not a <cec> element");

			ChildElementCollection childElements = new ChildElementCollection(value.GetAttribute("name"));

			foreach (XmlNode node in value.ChildNodes)
			{
				// Only child elements named ce are read; other elements and text nodes are
				// ignored.
				if ((node is XmlElement) && (node.Name == "ce"))
				{
					childElements.Add(ChildElement.FromXml((XmlElement)node));
				}
			}

			return childElements;
		}

		public virtual string ToXmlString(bool useEncodingValues = true)
		{
			var doc = new XmlDocument();

			return this.ToXml(doc, useEncodingValues).OuterXml;
		}

		public virtual XmlElement ToXml(XmlDocument document = null, bool useEncodingValues = true)
		{
			if (document == null)
				document = new XmlDocument();

			// This changes the whitespace setting of the document passed in. The returned <cec>
			// element is created by that document but not appended to it.
			document.PreserveWhitespace = true;

			XmlElement xmlChildElementList = document.CreateElement("cec");
			xmlChildElementList.SetAttribute("name", this.Name);

			for (int index = 0; (index < this.Length); index++)
			{
				xmlChildElementList.AppendChild(this[index].ToXml(document, useEncodingValues));
			}

			return xmlChildElementList;
		}

		public virtual JObject ToJson(bool includeEncodingMetadata = false)
		{
			var root = new JObject
			{
				["name"] = this.Name ?? "children"
			};

			var arr = new JArray();
			for (int i = 0; i < this.Length; i++)
			{
				// A null entry is added as a JSON null, which FromJson drops because it keeps only
				// object entries.
				arr.Add(this[i]?.ToJson(includeEncodingMetadata));
			}

			root["children"] = arr;
			return root;
		}

		public virtual string ToJsonString(bool includeEncodingMetadata = false, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
		{
			return this.ToJson(includeEncodingMetadata).ToString(formatting);
		}

		public static ChildElementCollection FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return new ChildElementCollection("children");

			return FromJson(JObject.Parse(json));
		}

		public static ChildElementCollection FromJson(JObject obj)
		{
			if (obj == null)
				return new ChildElementCollection("children");

			var cec = new ChildElementCollection(obj.Value<string>("name") ?? "children");
			var arr = obj["children"] as JArray;

			if (arr != null)
			{
				foreach (var elem in arr)
				{
					if (elem is JObject childObj)
					{
						cec.Add(ChildElement.FromJson(childObj));
					}
				}
			}

			return cec;
		}
	}
}
