using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using DataManager;
using PelteMex.AseCore.Ast;

namespace ProjectSys
{
	/// <summary>
	/// The variables and enums of one folder, saved as XML in the record's data.
	/// </summary>
	public class MpsVariableStore : MpsRecord, IAseVariableStore, IEnumerable<MpsVariable>
	{
		private const string XmlNode_Root = "vars";
		private const byte _currentVersion = 1;

		private readonly List<MpsVariable> _variables = new List<MpsVariable>();

		public Dictionary<string, AseEnum> Enums { get; } = new Dictionary<string, AseEnum>(StringComparer.OrdinalIgnoreCase);

		public override int ObjectTypeID
		{
			get { return (int)MpsObjectType.VariableStore; }
		}

		public int Count
		{
			get { return _variables.Count; }
		}

		public MpsVariableStore() : base("Variables")
		{
		}

		public MpsVariable this[string name]
		{
			get { return _variables.Find(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public bool HasVariable(string name)
		{
			return this[name] != null;
		}

		/// <summary>
		/// False when a variable of that name is already here; a new variable starts at its
		/// initial value unless it has a current one.
		/// </summary>
		public bool AddVariable(MpsVariable variable)
		{
			if (variable == null || string.IsNullOrEmpty(variable.Name) || HasVariable(variable.Name))
				return false;
			if (variable.CurrentValue == null)
				variable.Reset();
			_variables.Add(variable);
			_variables.Sort((a, b) => a.OrderIndex.CompareTo(b.OrderIndex));
			Save();
			return true;
		}

		public bool RemoveVariable(string name)
		{
			return _variables.Remove(this[name]) && Save();
		}

		/// <summary>
		/// Sets the initial value, making the variable when there is none of that name.
		/// </summary>
		public void SetInitialValue(string name, AseVariable value)
		{
			MpsVariable variable = this[name];
			if (variable == null)
			{
				AddVariable(new MpsVariable(name, value, MpsVarFlags.None) { OrderIndex = Count });
				return;
			}
			variable.InitialValue = value;
			Save();
		}

		#region IAseVariableStore

		/// <summary>
		/// The reference holds the variable's current value itself, so a change through it is a
		/// change here.
		/// </summary>
		public AseVarRef GetVariable(string varName)
		{
			MpsVariable variable = this[varName];
			return variable == null ? null : new AseVarRef(this, variable.Name, variable.CurrentValue);
		}

		/// <summary>
		/// A name not held yet makes a new variable starting at that value.
		/// </summary>
		public IAseVariableStore SetVariable(string varName, AseVariable var)
		{
			MpsVariable variable = this[varName];
			if (variable == null)
				AddVariable(new MpsVariable(varName, var != null ? var.Clone() : null, MpsVarFlags.None) { OrderIndex = Count, CurrentValue = var });
			else
				variable.CurrentValue = var;
			return this;
		}

		public IEnumerable<AseVarRef> GetVariablesEnumerator()
		{
			foreach (MpsVariable variable in _variables)
				yield return new AseVarRef(this, variable.Name, variable.CurrentValue);
		}

		#endregion

		/// <summary>
		/// Variables kept with the user's data keep their values unless resetSavedVars is set.
		/// </summary>
		public void ResetVariables(bool resetSavedVars)
		{
			foreach (MpsVariable variable in _variables)
			{
				if (resetSavedVars || !variable.HasFlag(MpsVarFlags.SaveToUser))
					variable.Reset();
			}
		}

		/// <summary>
		/// Variables kept with the user's data take the user's value for this folder when there is
		/// one; the others start again.
		/// </summary>
		public void ResetVariables(MpsUserDataStore userData, bool resetSavedVars)
		{
			MpsUserVariableSet userSet = userData != null ? userData[RecordID] : null;
			foreach (MpsVariable variable in _variables)
			{
				MpsUserVariable userVar;
				if (!resetSavedVars && variable.HasFlag(MpsVarFlags.SaveToUser) && userSet != null && userSet.TryGetValue(variable.Name, out userVar))
					variable.CurrentValue = userVar.Variable != null ? userVar.Variable.Clone() : null;
				else
					variable.Reset();
			}
		}

		/// <summary>
		/// Writes the store, which keeps the current values of the variables kept with the user's
		/// data.
		/// </summary>
		public void SavePersistentVariables()
		{
			if (_variables.Exists(v => v.HasFlag(MpsVarFlags.SaveToUser)))
				Save();
		}

		/// <summary>
		/// Counts the media that symbol, sound and video variables start with as used by this
		/// store.
		/// </summary>
		public void ResetReferences()
		{
			MpsManager manager = DataManager as MpsManager;
			if (manager == null)
				return;
			manager.MediaManager.RemoveReferenceBranch(GetRefPath());
			foreach (MpsVariable variable in _variables)
			{
				if ((variable.Type == AseValueType.Symbol || variable.Type == AseValueType.Audio || variable.Type == AseValueType.Video)
					&& variable.InitialValue != null && variable.InitialValue.Value != null)
					manager.MediaManager.AddReference(variable.InitialValue.Value.ToString(), GetRefPath());
			}
		}

		public IEnumerator<MpsVariable> GetEnumerator()
		{
			return _variables.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region load/save

		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			MpsVariableStore src = srcRecord as MpsVariableStore;
			if (src == null || !base.CopyOrClone(srcRecord, bCopy))
				return false;
			_variables.Clear();
			Enums.Clear();
			using (var stream = new MemoryStream())
			{
				SaveXml(stream, src.Save);
				stream.Position = 0;
				LoadXml(stream, Load);
			}
			return true;
		}

		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;
			reader.ReadByte();
			_variables.Clear();
			Enums.Clear();
			LoadXml(reader.BaseStream, Load);
			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;
			writer.Write(_currentVersion);
			return SaveXml(writer.BaseStream, Save);
		}

		private bool Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Root);
			foreach (MpsVariable variable in _variables)
				variable.Save(writer);
			foreach (AseEnum enumItem in Enums.Values)
				enumItem.Save(writer);
			writer.WriteEndElement();
			return true;
		}

		private bool Load(XPathNavigator node)
		{
			foreach (XPathNavigator child in node.SelectChildren(XPathNodeType.Element))
			{
				if (string.Equals(child.Name, MpsVariable.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					var variable = new MpsVariable();
					variable.Load(child);
					_variables.Add(variable);
				}
				else if (string.Equals(child.Name, AseEnum.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					var enumItem = new AseEnum();
					if (enumItem.Load(child) && !string.IsNullOrEmpty(enumItem.Name))
						Enums[enumItem.Name] = enumItem;
				}
			}
			return true;
		}

		#endregion
	}
}
