/*
 * Extends the data manager's record factory: two object type codes create recording and
 * recording-cluster records, and any other code goes to the base.
 */
using System.Xml.XPath;
using DataManager;
using ProjectSys;

namespace PelteMex.LWData
{
	public class RecordingManager: DataManager.DataManager
	{
		protected override DataManager.DataRecord CreateRecord(int objectType)
		{
			switch (objectType)
			{
				case 2030:
					return new RecordingDataRecord();
				case 2031:
					return new RecordingClusterDataRecord();
			}
			return base.CreateRecord(objectType);
		}
	}
}
