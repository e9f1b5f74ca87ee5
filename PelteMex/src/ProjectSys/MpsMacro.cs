/*
 * Stores a named macro (script text, description key and parameter list) and exposes it through
 * IActionMacro. It persists as a single "macro" XML element, either in a standalone file or inside
 * a binary record stream after a version byte. Compilation is lazy and cached: it runs on the
 * first Compile call with an evaluator and is rerun only after the script changes or the macro is
 * copied. ResetReferences replaces the media reference branch at the macro's reference path with
 * references found in the script, then commits them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using DataManager;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Core;

namespace ProjectSys
{
    public class MpsMacro : MpsRecord, IActionMacro
    {
        /// <summary>
        /// Written by WriteData ahead of the XML payload; ReadData reads this byte back but does
        /// not check it.
        /// </summary>
        protected const byte _currentVersion = 1;
        protected const string XmlNode_Macro = "macro";
        protected const string XmlNode_Script = "script";
        protected const string XmlNode_Param = "param";
        protected const string XmlAttr_Name = "name";
        protected const string XmlAttr_Description = "desc";
        protected const string XmlNode_Tag = "tag";

        /// <summary>
        /// Its Name always comes from the owning macro, so renaming the macro changes the
        /// function's name without touching this object.
        /// </summary>
        protected class MpsFunctionInfo : AseFunctionInfo
        {
            private MpsMacro _macro;

            public string DescriptionKey
            {
                get { return _descriptionKey; }
                set { _descriptionKey = value; }
            }

            public AseParamInfo[] Params
            {
                get { return _params; }
                set { _params = value; }
            }

            public MpsFunctionInfo(MpsMacro macro)
            {
                _macro = macro;
            }

            /// <summary>
            /// The copy keeps the same owner macro as the source, so both report the same Name.
            /// </summary>
            public MpsFunctionInfo(MpsMacro.MpsFunctionInfo info) : base(info)
            {
                _macro = info._macro;
            }

            public override string Name
            {
                get { return _macro.Name; }
            }

            public MpsFunctionInfo Clone()
            {
                return new MpsFunctionInfo(this);
            }
        }

        /// <summary>
        /// _execNode is valid only while _didCompile is true; the Script setter and CopyOrClone
        /// clear the flag so the next Compile re-evaluates.
        /// </summary>
        protected bool _didCompile;
        protected AstNode _execNode;
        protected string _script;
        protected MpsMacro.MpsFunctionInfo _functionInfo;

        #region IActionMacro Members

        public AseFunctionInfo FunctionInfo
        {
            get { return _functionInfo; }
        }

        public AseParamInfo[] Params
        {
            get { return _functionInfo.Params; }
        }

        public string DescriptionKey
        {
            get { return _functionInfo.DescriptionKey; }
        }

        string IActionMacro.Name
        {
            get
            {
                return Name;
            }
        }

        string IActionMacro.Description
        {
            get
            {
                return _functionInfo.DescriptionKey;
            }
        }
        #endregion

        #region Properties

        public string Script
        {
            get { return _script; }
            set
            {
                // The script is stored as given, null included; clearing the flag below forces a
                // recompile of the new text.
                _script = value;
                _didCompile = false;
            }
        }

        #endregion

        /// <summary>
        /// Leaves the name null; the static Load fills the fields from XML afterwards.
        /// </summary>
        public MpsMacro()
            : this(null, null, null)
        { }

        public MpsMacro(string name, string descriptionKey, string script)
            : base(name)
        {
            _functionInfo = new MpsMacro.MpsFunctionInfo(this);
            _functionInfo.DescriptionKey = descriptionKey;
            // Goes through the property so the compile flag starts out false.
            Script = script;
            _functionInfo.Params = new AseParamInfo[0];
        }

        public MpsMacro(string name, string description, string script,
            string[] paramNames)
            : this(name, description, script)
        {
            // A null array keeps the empty parameter list set by the chained constructor; each
            // name becomes a parameter with null type and description.
            if (paramNames != null)
            {
                _functionInfo.Params = new AseParamInfo[paramNames.Length];
                for (int i = 0; i < paramNames.Length; i++)
                {
                    _functionInfo.Params[i] = new AseParamInfo(null,
                        null, paramNames[i], null, false);
                }
            }
        }

        /// <summary>
        /// Returns null if the document has no root "macro" element or if anything throws, such as
        /// a missing file or malformed XML. The import flag lets a non-empty name attribute rename
        /// the new macro.
        /// </summary>
        public static MpsMacro Load(string fileName)
        {
            MpsMacro macro = new MpsMacro();
            try
            {
                XmlReader reader = XmlReader.Create(fileName);
                XPathDocument doc = new XPathDocument(reader);

                XPathNavigator nav = doc.CreateNavigator().SelectSingleNode(XmlNode_Macro);
                if (nav == null) return null;
                macro.Load(nav, true);

                reader.Close();

                return macro;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any exception while creating or writing the file gives false instead of propagating.
        /// </summary>
        public bool Save(string fileName)
        {
            try
            {
                XmlWriter writer = XmlHelper.CreateWriter(fileName);
                bool ret = Save(writer);
                writer.Close();
                return ret;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The given array is stored itself, not copied, and the rename is done after the
        /// description and parameters are set.
        /// </summary>
        public void Set(string name, string descriptionKey,
            AseParamInfo[] info)
        {
            _functionInfo.DescriptionKey = descriptionKey;
            _functionInfo.Params = info;
            this.Rename(name);
        }

        /// <summary>
        /// With a null evaluator, or once compiled, this returns the cached node, which is null if
        /// nothing has compiled yet. If evaluation yields something other than a script block, null
        /// is cached and the flag is still set, so later calls do not retry until Script changes.
        /// </summary>
        public AstNode Compile(AseEvaluator eval)
        {
            if (eval != null && !_didCompile)
            {
                AstScriptBlock scriptNode = eval.EvaluateScript(_script) as AstScriptBlock;
                if (scriptNode != null)
                {
                    scriptNode.ScriptName = GetPrototypeString(false);
                }

                _execNode = scriptNode;
                _didCompile = true;
            }
            return _execNode;
        }

        public string GetPrototypeString(bool includeTypes)
        {
            return _functionInfo.GetPrototypeString(includeTypes);
        }

        /// <summary>
        /// Walks up the FirstParent chain and returns the nearest MpsFolder that is not an
        /// MpsSystemFolder, or null at the top.
        /// </summary>
        public MpsFolder GetContainingFolder()
        {
            for (DataFolder folder = FirstParent; folder != null; folder = folder.FirstParent)
            {
                if ((folder is MpsFolder) && !(folder is MpsSystemFolder))
                {
                    return (MpsFolder)folder;
                }
            }
            return null;
        }

        #region overrides

        public override int ObjectTypeID
        {
            get
            {
                return (int)DisplayObjectTypes.DvTypes.ActionMacro;
            }
        }

        /// <summary>
        /// References are rebuilt only when the base save succeeds.
        /// </summary>
        public bool Save(AseEngine engine, AseEvaluator evaluator)
        {
            if (!base.Save())
            {
                return false;
            }
            ResetReferences(engine, evaluator);
            return true;
        }

        public void ResetReferences(MpsContext context)
        {
            if (context == null || context.MediaManager == null)
            {
                return;
            }

            string path = GetRefPath();
            // The old branch is removed first, so references the script no longer uses do not
            // survive the recount.
            context.MediaManager.RemoveReferenceBranch(path);

            context.IncrementScriptReferences(_script, path);

            context.MediaManager.CommitReferences();
        }

        /// <summary>
        /// Does nothing unless the macro belongs to an MpsManager with a media manager. Unlike the
        /// context overload, it counts references from the compiled tree, which may be the cached
        /// one.
        /// </summary>
        public void ResetReferences(AseEngine engine, AseEvaluator evaluator)
        {
            MpsManager manager = this.DataManager as MpsManager;
            if (manager == null)
            {
                return;
            }
            MpsMediaCacheManager media = manager.MediaManager;
            if (media == null)
            {
                return;
            }

            Compile(evaluator);

            string path = GetRefPath();
            media.RemoveReferenceBranch(path);

            MpsContext.IncrementScriptReferences(media, engine, _execNode, path);

            media.CommitReferences();
        }

        /// <summary>
        /// A source that is not an MpsMacro is rejected before the base copy runs.
        /// </summary>
        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            MpsMacro src = srcRecord as MpsMacro;
            if (src == null)
            {
                return false;
            }

            if (!base.CopyOrClone(srcRecord, bCopy))
            {
                return false;
            }

            _script = src._script;
            // A new function info owned by this macro means Name reflects the copy, but the Params
            // array is shared with the source, not duplicated.
            _functionInfo = new MpsMacro.MpsFunctionInfo(this);
            _functionInfo.DescriptionKey = src._functionInfo.DescriptionKey;
            _functionInfo.Params = src._functionInfo.Params;
            // The script field was set directly, bypassing the setter, so the compile cache is
            // cleared here.
            _didCompile = false;
            _execNode = null;
            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (!base.ReadData(reader))
            {
                return false;
            }

            reader.ReadByte();

            // The rest of the stream is the macro XML written by WriteData.
            return LoadXml(reader.BaseStream, Load);
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (!base.WriteData(writer))
            {
                return false;
            }

            writer.Write(_currentVersion);

            // Layout matches ReadData: base data, one version byte, then the macro XML.
            return SaveXml(writer.BaseStream, Save);
        }

        #endregion

        #region xml

        public bool Load(XPathNavigator node, bool import)
        {
            if (import)
            {
                string name = node.GetAttribute(XmlAttr_Name, string.Empty);
                if (!string.IsNullOrEmpty(name))
                {
                    this.Rename(name);
                }
            }

            return Load(node);
        }

        /// <summary>
        /// A missing description attribute gives an empty key. Child names match
        /// case-insensitively, and elements other than script and param are skipped. If several
        /// script elements appear, the last one wins; if none appears, the script is left
        /// unchanged. Parameters are replaced with those found, in document order.
        /// </summary>
        protected bool Load(XPathNavigator node)
        {
            XPathNavigator navigator = node.CreateNavigator();
            List<AseParamInfo> pInfos = new List<AseParamInfo>();

            _functionInfo.DescriptionKey = navigator.GetAttribute(XmlAttr_Description, string.Empty);

            XPathNodeIterator iter = navigator.SelectChildren(XPathNodeType.Element);
            while (iter.MoveNext())
            {
                XPathNavigator current = iter.Current;
                string name = current.Name;

                if (string.Equals(name, XmlNode_Script, StringComparison.OrdinalIgnoreCase))
                {
                    Script = XmlHelper.ReadCData(current, string.Empty);
                }
                else if (string.Equals(name, XmlNode_Param, StringComparison.OrdinalIgnoreCase))
                {
                    pInfos.Add(LoadParam(current));
                }
            }

            _functionInfo.Params = pInfos.ToArray();

            return true;
        }

        public bool Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Macro);

            // A fresh GUID is written on every save, so saving the same macro twice yields
            // different output. Load never reads this attribute.
            writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());

            writer.WriteAttributeString(XmlAttr_Name, this.Name);
            writer.WriteAttributeString(XmlAttr_Description, _functionInfo.DescriptionKey);

            // Parameters are written before the script, but Load accepts the children in any
            // order.
            for (int i = 0; i < _functionInfo.Params.Length; i++)
            {
                SaveParam(writer, _functionInfo.Params[i]);
            }

            XmlHelper.WriteCData(writer, XmlNode_Script, Script);

            writer.WriteEndElement();

            return true;
        }

        protected AseParamInfo LoadParam(IXPathNavigable node)
        {
            XPathNavigator navigator = node.CreateNavigator();
            string name = navigator.GetAttribute(XmlAttr_Name, string.Empty);
            string desc = navigator.GetAttribute(XmlAttr_Description, string.Empty);

            // Loaded parameters are always typed as Object; a missing name or desc attribute
            // becomes an empty string.
            return new AseParamInfo(typeof(Object), null, name, desc);
        }

        protected void SaveParam(XmlWriter writer, AseParamInfo param)
        {
            writer.WriteStartElement(XmlNode_Param);

            writer.WriteAttributeString(XmlAttr_Name, param.Name);
            writer.WriteAttributeString(XmlAttr_Description, param.Description);

            writer.WriteEndElement();
        }

        #endregion
    }
}
