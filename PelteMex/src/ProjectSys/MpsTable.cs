/*
 * Table record with no data of its own beyond a version byte, so its stored layout is the base
 * data, then MpsRecord's version byte, then this one.
 */
using System.Xml.XPath;
using System.IO;
using System.IO.Compression;

using DataManager;
using PelteMex.Atom;
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Ast;
using PelteMex.Atom.Render;

using PelteMex.Core;


namespace ProjectSys
{
	public class MpsTable : MpsRecord
	{
		//
		// which version do we wnat to save out now?
		//
		const byte _currentVersion = 1;

		//
		// construction
		//
		
		public override int ObjectTypeID
		{
			get { return (int)MpsObjectType.Table; }
		}


		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			if (!(srcRecord is MpsTable))
				return false;
			
			
			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;
			
					
			return true;
		}
		
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// Skips this class's version byte without checking it.
			reader.ReadByte();
			return true;
		}
		
		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;
				
			writer.Write(_currentVersion);
			return true;
		}

		public MpsTable() {}
	}
}
