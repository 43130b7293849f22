/*
 * Reads and writes settings objects against XML elements by reflection. LoadConfigInfo walks the
 * mapped properties of the runtime type and copies attributes, single child elements and runs of
 * like-named children into them, recursing into new instances of nested node types. UpdateNodeInfo
 * walks the same properties the other way, setting attributes and creating or replacing child
 * elements. Both use MappedProperties, IsNodeList and GetNodeName, so the two directions agree on
 * which properties map and which element names are used. Nested node types need a public
 * parameterless constructor, since Activator.CreateInstance builds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Nordalio.Config
{
    /// <summary>
    /// Maps a settings class to an element of the settings file: each public string property is an
    /// attribute of the element, each property holding a ConfigNode is a child element, and a list
    /// of ConfigNodes is a run of child elements. The element of a class is named by its
    /// <see cref="NodeNameAttribute"/>, or else by the class name. Properties marked
    /// <see cref="NotAttributeAttribute"/> are not kept in the file.
    /// </summary>
    public abstract class ConfigNode
    {
        /// <summary>
        /// Fills this object from <paramref name="node"/>, or from its child named
        /// <paramref name="nodeName"/> when a name is given.
        /// </summary>
        public void LoadConfigInfo(Node node, string nodeName)
        {
            // A node that is not an XmlElement leaves element null, so the method returns without
            // changing anything.
            XmlElement element = node.UnderlyingNode as XmlElement;
            if (!string.IsNullOrEmpty(nodeName))
            {
                // The indexer takes the first direct child with that name. For example, with
                // nodeName "Settings" and <Root><Settings .../></Root>, values load from the
                // Settings child.
                element = element == null ? null : element[nodeName];
            }
            if (element == null)
            {
                return;
            }
            foreach (PropertyInfo property in MappedProperties(GetType()))
            {
                Type type = property.PropertyType;
                if (type == typeof(string))
                {
                    XmlAttribute attribute = element.Attributes[property.Name];
                    if (attribute != null)
                    {
                        // A missing attribute leaves the property at its current value, so
                        // defaults set by the constructor survive loading.
                        property.SetValue(this, attribute.Value, null);
                    }
                }
                else if (typeof(ConfigNode).IsAssignableFrom(type))
                {
                    XmlElement child = element[GetNodeName(type)];
                    if (child != null)
                    {
                        // A fresh instance replaces whatever the property held. When the child
                        // element is absent, the existing value stays.
                        ConfigNode value = (ConfigNode)Activator.CreateInstance(type);
                        value.LoadConfigInfo(new Node(node.Document, child), "");
                        property.SetValue(this, value, null);
                    }
                }
                else if (IsNodeList(type))
                {
                    Type itemType = type.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(type);
                    // Only direct children named after the item type are taken. The property is
                    // always replaced, with an empty list when none match.
                    foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == GetNodeName(itemType)))
                    {
                        ConfigNode item = (ConfigNode)Activator.CreateInstance(itemType);
                        item.LoadConfigInfo(new Node(node.Document, child), "");
                        list.Add(item);
                    }
                    property.SetValue(this, list, null);
                }
            }
        }

        /// <summary>
        /// Writes this object's values into <paramref name="node"/>, creating the child elements
        /// it lacks.
        /// </summary>
        public void UpdateNodeInfo(Node node)
        {
            // Unlike LoadConfigInfo, this cast throws when the node is not an element.
            XmlElement element = (XmlElement)node.UnderlyingNode;
            foreach (PropertyInfo property in MappedProperties(GetType()))
            {
                Type type = property.PropertyType;
                object value = property.GetValue(this, null);
                if (type == typeof(string))
                {
                    if (value == null)
                    {
                        // A null string removes the attribute, so a later load leaves that
                        // property at its default.
                        element.RemoveAttribute(property.Name);
                    }
                    else
                    {
                        element.SetAttribute(property.Name, (string)value);
                    }
                }
                else if (typeof(ConfigNode).IsAssignableFrom(type))
                {
                    if (value == null)
                    {
                        // A null nested object leaves any existing child element in the file
                        // untouched.
                        continue;
                    }
                    XmlElement child = element[GetNodeName(type)];
                    if (child == null)
                    {
                        child = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(GetNodeName(type)));
                    }
                    ((ConfigNode)value).UpdateNodeInfo(new Node(node.Document, child));
                }
                else if (IsNodeList(type))
                {
                    string itemName = GetNodeName(type.GetGenericArguments()[0]);
                    // ToList copies the matches first, because removing children while enumerating
                    // ChildNodes would change the collection being walked. Old items are cleared
                    // before writing, so a null list deletes them all and a two-item list writes
                    // exactly two elements.
                    foreach (XmlElement old in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == itemName).ToList())
                    {
                        element.RemoveChild(old);
                    }
                    if (value == null)
                    {
                        continue;
                    }
                    foreach (ConfigNode item in (IList)value)
                    {
                        XmlElement child = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(itemName));
                        item.UpdateNodeInfo(new Node(node.Document, child));
                    }
                }
            }
        }

        private static IEnumerable<PropertyInfo> MappedProperties(Type type)
        {
            // Only public read-write instance properties are mapped. Properties of other types,
            // such as ints or enums, pass through all three branches untouched.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && !p.IsDefined(typeof(NotAttributeAttribute), true));
        }

        private static bool IsNodeList(Type type)
        {
            // Only List<T> itself counts, with T deriving from ConfigNode. Arrays and other IList
            // types are not mapped.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                && typeof(ConfigNode).IsAssignableFrom(type.GetGenericArguments()[0]);
        }

        private static string GetNodeName(Type type)
        {
            NodeNameAttribute attribute = (NodeNameAttribute)Attribute.GetCustomAttribute(type, typeof(NodeNameAttribute));
            // For example, a class Foo without the attribute maps to an element named "Foo".
            return attribute != null ? attribute.NodeName : type.Name;
        }
    }
}
