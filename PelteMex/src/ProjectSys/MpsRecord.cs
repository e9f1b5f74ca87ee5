/*
 * Base record for the project types. It adds a one-byte version after the base data, builds a
 * reference path from the record ID, and provides helpers that keep an XML document either in an
 * alternate stream or in any stream. LoadXml parses a stream and hands the loader the document's
 * root element, while SaveXml hands the saver a writer and closes it afterwards. The dump helpers
 * copy a stream's remaining bytes, or a saver's XML, to a file.
 */
using System.Xml;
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
	// application level record class
	public class MpsRecord : DataRecord
	{
		//
		// which version do we wnat to save out now?
		//
		const byte _currentVersion = 1;
		
		public MpsRecord() 
		{
		}
		
		public MpsRecord(string name) : base(name)
		{	
		}


		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			if (!(srcRecord is MpsRecord))
				return false;
			
			
			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;
			
					
			return true;
		}
		
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// Consumes the version byte without checking it, which keeps subclasses aligned with
			// what WriteData wrote.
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

		public string  GetRefPath()
		{
			// For example, record ID 42 gives \R42.
			return "\\R" + RecordID.ToString(); 
		}

		protected bool LoadXmlStream(int streamIdx, XmlLoad loader)
		{
			if (loader == null)
				return false;
		
			AltStream stream = GetAltStream(streamIdx);
			if (stream == null)
				return false;
				
			// The result of the stream load is not passed on; this method returns true once the
			// stream exists.
			stream.Load(delegate(BinaryReader reader, object tag)
					{ return LoadXml(reader.BaseStream, loader); }
				);
			return true;
		}
		
		protected bool SaveXmlStream(int streamIdx, XmlSave saver)
		{
			return SaveSpecificAltStream(streamIdx, delegate(BinaryWriter writer, object tag)
					{ return SaveXml(writer.BaseStream, saver); }, null, RecordCompressionEnum.Default);
		}
		
		public delegate bool XmlLoad(XPathNavigator node);
		public delegate bool XmlSave(XmlWriter writer);
		
		public static bool LoadXml(Stream stream, XmlLoad loader)
		{
			// A stream already at its end counts as nothing to load.
			if ((stream == null) || (stream.Position >= stream.Length))
				return false;
		
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources referenced by the XML are not fetched.
			doc.XmlResolver = null;
			try
			{
				doc.Load(stream);
			}
			catch
			{
				return false;
			}
			XPathNavigator node = doc.CreateNavigator();
			// Moves from the document node to the root element, whose children MpsProject.Load
			// walks.
			node.MoveToFirstChild();
			
			return loader(node);
		}
		
		public static bool SaveXml(Stream stream, XmlSave saver)
		{
			if (stream == null)
				return false;
			
			try
			{
				XmlWriter writer = XmlHelper.CreateWriter(stream);
				// The saver's own return value is ignored; only an exception makes this method
				// return false.
				saver(writer);
				writer.Close();
			}
			catch
			{
				return false;
			}
			
			return true;
		}
		
		
		protected void DumpReadStream(BinaryReader reader, string fileName)
		{
			// peek the stream and dump it into a file
			long start = reader.BaseStream.Position;
			byte[] data = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
			FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.WriteThrough);
			
			fileStream.Write(data, 0, data.Length);
			fileStream.Close();
			
			// seek back to beginning of stream
			reader.BaseStream.Position = start;
		}
		
		protected void DumpXml(XmlSave saver, string fileName)
		{
			try
			{
				XmlWriter writer = XmlHelper.CreateWriter(fileName);
				saver(writer);
				writer.Close();
			}
			catch
			{
			}
			
		}
	}
	
}
