/*
 * Declares a tree of named, typed config nodes, each with a Value, a Parent and Children, reached
 * by path strings through GetNode, InsertNode and the typed Get/Set pairs. Nodes also hold an
 * editable list of string Choices, a Visible flag and a NodeMutationEvent for changes. GetConfig
 * links any node to the IConfig that holds it, and IReadOnlyConfig extends this interface, so a
 * config is itself a node.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Prinonia.Core.Config
{
    public interface IConfigNode
    {
        ConfigNodeValueType Type { get; set; }
        string Name { get; set; }
        object Value { get; set; }

        string RawValue { get; }
        bool Visible { get; set; }
        IConfigNode[] Children { get; }
        IEnumerable<string> Choices { get; }
        int ChoicesCount { get; }
        IConfigNode Parent { get; }

        string ToString();
        void SetChoices(IEnumerable<string> choices);

        void AddChoice(string choice);
        void InsertChoice(int index, string choice);
        void RemoveChoice(string choice);
        void ClearChoices();

        string GetChoice(int index);
        void SetChoice(int index, string value);

        /// <summary>
        /// [In] marks the parameter as input-only for interop marshaling; it has no effect on
        /// ordinary managed calls.
        /// </summary>
        void AddNode([In] IConfigNode node);
        void RemoveNode([In] IConfigNode node);
        IConfigNode GetNode(string nodePath);
        IConfigNode InsertNode(string nodePath);
        IConfigNode InsertNode(string nodePath, ConfigNodeValueType type);
        IConfigNode InsertNode(int index, [In] IConfigNode node);
        IConfigNode MoveNode(int oldIndex, int newIndex);

        void RestoreFromDefault(bool deep, IConfig defaultConfig);

        IConfig GetConfig();
        IConfigNode[] GetNodes();
        string GetNodePath();

        object GetValue(string nodePath, object defaultValue);
        object GetValue(string nodePath);
        void SetValue(string nodePath, object value);
        void SetValue(string nodePath, object value, ConfigNodeValueType type);
        void SetValueCreate(string nodePath, object value);
        void SetValueCreate(string nodePath, object value, ConfigNodeValueType type);

        bool GetBoolean(string nodePath);
        void SetBoolean(string nodePath, bool value);

        string GetString(string nodePath);
        void SetString(string nodePath, string value);

        string GetPath(string nodePath);
        void SetPath(string nodePath, string value);

        /// <summary>
        /// Only the int and double getters take a default value; GetBoolean and GetString do not.
        /// </summary>
        int GetInt(string nodePath, int defaultValue);
        void SetInt(string nodePath, int value);

        double GetDouble(string nodePath, double defaultValue);
        void SetDouble(string nodePath, double value);

        bool IsRootNode();

        event ConfigNodeMutationHandler NodeMutationEvent;
    }
}
