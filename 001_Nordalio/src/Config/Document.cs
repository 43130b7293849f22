/*
 * Wraps an XmlDocument holding configuration, running XPath queries against it and wrapping the
 * matches in Node objects bound to this document. Each load first clears the document, remembers
 * the path only when loading from a file, and caches the top-level "logcb" element as the root
 * node. Loads, clears and saves lock on the instance. Saving writes tab-indented UTF-8 and, on
 * IOException, retries under numbered file names.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Nordalio.Config
{
	public class Document : IXPathNavigable
	{
		/// <summary>
		/// Stored as object and cast to XmlDocument at every use; ReplaceUnderlyingDocument can
		/// swap it out.
		/// </summary>
		protected object doc;

		protected Node rootNode;
		protected string fileName;

		public Document()
		{
			this.fileName = String.Empty;
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, loading does not fetch external resources referenced by the XML.
			xmlDoc.XmlResolver = null;
			this.doc = xmlDoc;
		}

		public Document(XmlDocument doc)
		{
			this.fileName = String.Empty;
			this.doc = doc;
		}

		/// <summary>
		/// Yields an empty array, not null, when the query matches nothing.
		/// </summary>
		public Node[] GetNodes(string query)
		{
			XmlNodeList nodes = ((XmlDocument)this.doc).SelectNodes(query);

			Node[] result = new Node[nodes.Count];
			for(int i = 0; i < nodes.Count; i++)
			{
				result[i] = new Node(this, nodes.Item(i));
			}
			return result;
		}

		public Node GetNode(string query)
		{
			XmlNode node = ((XmlDocument)this.doc).SelectSingleNode(query);
			if (node == null)
			{
				return null;
			}
			return new Node(this, node);
		}

		public Node CreateNode(string name)
		{
			return new Node(this, name);
		}

		/// <summary>
		/// The copy belongs to this document but has no parent until it is appended somewhere.
		/// </summary>
		public Node ImportNode(Node srcNode, bool deep)
		{
			XmlNode node = ((XmlDocument)this.doc).ImportNode((XmlNode)srcNode.UnderlyingNode, deep);
			return new Node(this, node);
		}

		public void ClearDocument()
		{
			lock(this)
			{
				((XmlDocument)this.doc).RemoveAll();
				this.rootNode = null;
			}
		}

		public void Load(string filepath)
		{
			lock(this)
			{
				// Locks are reentrant for one thread, so the nested lock in ClearDocument does not
				// block here.
				this.ClearDocument();

				this.fileName = filepath;
				((XmlDocument)this.doc).Load(filepath);
				// Stays null when the loaded XML has no top-level "logcb" element.
				this.rootNode = this.GetNode("logcb");
			}
		}

		public virtual void Load(TextReader txtReader)
		{
			lock(this)
			{
				this.ClearDocument();

				this.fileName = String.Empty;
				((XmlDocument)this.doc).Load(txtReader);
				this.rootNode = this.GetNode("logcb");
			}
		}

		public virtual void Load(XmlReader reader)
		{
			lock(this)
			{
				this.ClearDocument();

				this.fileName = String.Empty;
				((XmlDocument)this.doc).Load(reader);
				this.rootNode = this.GetNode("logcb");
			}
		}

		public virtual void LoadXml(string xml)
		{
			lock(this)
			{
				this.ClearDocument();

				this.fileName = String.Empty;
				((XmlDocument)this.doc).LoadXml(xml);
				this.rootNode = this.GetNode("logcb");
			}
		}

		/// <summary>
		/// Saves the doc in UTF-8
		/// </summary>
		public void Save()
		{
			// Uses the path from the last Load(string); after any other load or construction this
			// is empty.
			this.Save(this.fileName);
		}

		/// <summary>
		/// Saves the doc in UTF-8
		/// </summary>
		public void Save(string filePath)
		{
			lock(this)
			{
				int createIteration = 0;
				string dfileName = string.Empty;
				string dfileExt = string.Empty;
				while(true)
				{
					try
					{
						Document.SaveXml((XmlDocument)this.doc, filePath);
						return;
					}
					catch(IOException)
					{
						createIteration++;
						// Five attempts in total: the given path, then four numbered names before
						// the exception is rethrown.
						if (createIteration > 4)
						{
							throw;
						}
						if (dfileName.Length == 0)
						{
							int extLength = 4;
							// Splits off the last four characters, e.g. "app.xml" gives "app" and
							// ".xml", so retries write "app1.xml", "app2.xml" and so on.
							dfileName = filePath.Substring(0, filePath.Length - extLength);
							dfileExt = filePath.Substring(filePath.Length - extLength);
						}
						filePath = dfileName + createIteration.ToString() + dfileExt;
					}
				}
			}
		}

		public bool IsEmpty()
		{
			lock(this)
			{
				// True after construction or ClearDocument.
				return ((XmlDocument)this.doc).FirstChild == null;
			}
		}

		internal void ReplaceUnderlyingDocument(XmlDocument doc)
		{
			lock(this)
			{
				this.doc = doc;
				this.rootNode = this.GetNode("logcb");
			}
		}

		internal static void SaveXml(XmlDocument doc, string fileName)
		{
			XmlTextWriter xmlW = null;
			try
			{
				xmlW = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
				xmlW.Formatting = Formatting.Indented;
				xmlW.Indentation = 1;
				xmlW.IndentChar = '\t';
				doc.Save(xmlW);
			}
			finally
			{
				// Closing in finally releases the file handle even when writing fails, before Save
				// tries the next name.
				if (xmlW != null)
				{
					xmlW.Close();
				}
			}
		}

		public XPathNavigator CreateNavigator()
		{
			return ((XmlDocument)this.doc).CreateNavigator();
		}

		public virtual Node RootNode
		{
			get
			{
				return this.rootNode;
			}
			set
			{
				this.rootNode = value;
			}
		}

		public virtual object UnderlyingDocument
		{
			get
			{
				return this.doc;
			}
		}

	}
}
