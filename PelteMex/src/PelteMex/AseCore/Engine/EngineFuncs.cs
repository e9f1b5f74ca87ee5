/*
 * Static helpers marked with ActionAttr and its description keys as actions for the script engine.
 * Time helpers convert seconds to and from 100-ns ticks and milliseconds. Random numbers come from
 * one shared Random. Most list and table helpers forward to AseListVar or AseTableVar, and on a
 * null table or list they do nothing or return 0. NewPageFromTemplate creates no page: it logs the
 * request through DbPrint and pushes it on a static stack, which other code drains through
 * NewPageFromTemplateStackCount, Pop and Clear. The Random and the stack are static, so all
 * callers and contexts share them.
 */
using System;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Engine
{
	// **** EngineFuncs ****
	[ActionAttr(null, null, ActionCategory.System)]
    public partial class EngineFuncs
    {
		#region Methods

		/// <summary>
		/// The input counts 100-ns units, 10,000,000 per second, the same unit as DateTime.Ticks:
		/// 15,000,000 gives 1.5.
		/// </summary>
		[ActionAttr(true)]
		public static Double NsecToDouble(long nsecs)
		{
			return nsecs / 10000000.0;
		}

		[ActionAttr(true)]
		public static Double MsecToDouble(uint msecs)
		{
			return msecs / 1000.0;
		}

		/// <summary>
		/// The cast truncates toward zero: 0.25 seconds gives 2,500,000 ticks.
		/// </summary>
		[ActionAttr(true)]
		public static long DoubleToNsec(double secs)
		{
			return (long)(secs * 10000000.0);
		}

		/// <summary>
		/// Truncates rather than rounds: 1.9999 seconds gives 1999.
		/// </summary>
		[ActionAttr(true)]
		public static uint DoubleToMsec(double secs)
		{
			return (uint)(secs * 1000.0);
		}

		[ActionAttr("ToString_DescriptionKey")]
		public static string ToString([ActionParam("object", "ToString_object_desc")] object obj)
		{
			// A null object stays null instead of becoming an empty string.
			return (obj != null) ? obj.ToString() : null;
		}

		[ActionAttr("IIf_DescriptionKey")]
		public static object IIf([ActionParam("IIf_expression_desc")] bool expression, [ActionParam("IIf_trueObject_desc")] object trueObject, [ActionParam("IIf_falseObject_desc")] object falseObject)
		{
			// The caller evaluates both trueObject and falseObject before the call, so this picks
			// between two values that already exist.
			return expression ? trueObject : falseObject;
		}

		/// <summary>
		/// Seeded once from Environment.TickCount and shared by both RandomNumber overloads.
		/// </summary>
		private static Random _rnd = new Random(Environment.TickCount);
		[ActionAttr("SystemTic_DescriptionKey")]
		public static double SystemTic()
		{
			// Local time in seconds as a double, so two calls differ by the elapsed seconds.
			return NsecToDouble(DateTime.Now.Ticks);
		}

		[ActionAttr("RandomNumber1_DescriptionKey")]
		public static double RandomNumber([ActionParam("RandomNumber1_max_desc")] int max)
		{
			try
			{
				// Next(max) yields 0 to max-1, and adding 1 moves that to 1 to max: max 6 gives 1
				// to 6. A max of 0 or below gives 0.
				return (max <= 0) ? 0 : 1 + _rnd.Next(max);
			}
			catch
			{
				return 1.0;
			}
		}

		[ActionAttr("RandomNumber2_DescriptionKey")]
		public static double RandomNumber([ActionParam("RandomNumber2_min_desc")] int min, [ActionParam("RandomNumber2_max_desc")] int max)
		{
			try
			{
				// Next excludes its upper bound, so max + 1 makes max reachable: (3, 5) gives 3, 4
				// or 5. When min exceeds max + 1, Next throws and the catch returns min, so (5, 3)
				// gives 5.
				return _rnd.Next(min, max + 1);
			}
			catch
			{
				return min;
			}
		}

		[ActionAttr("NewList0_DescriptionKey")]
		public static AseListVar NewList()
		{
			return new AseListVar();
		}

		[ActionAttr("NewListV_DescriptionKey")]
		public static AseListVar NewList([ActionParam("NewListV_items_desc")] params object[] items)
		{
			return new AseListVar(items);
		}

		[ActionAttr("GetListLength_DescriptionKey")]
		public static double GetListLength([ActionParam("GetListLength_list_desc")] AseListVar list)
		{
			// A null list counts as length 0.
			return (list != null) ? list.Count : 0;
		}

		[ActionAttr("DeleteListItem_DescriptionKey")]
		public static void DeleteListItem([ActionParam("DeleteListItem_list_desc")] AseListVar list, [ActionParam("DeleteListItem_item_desc")] object item)
		{
			if (list == null)
				return;

			list.DeleteElement(item);
		}

		[ActionAttr("InsertListItem_DescriptionKey")]
		public static void InsertListItem([ActionParam("InsertListItem_list_desc")] AseListVar list, [ActionParam("InsertListItem_afterItem_desc")] object afterItem, [ActionParam("InsertListItem_value_desc")] object value)
		{
			// Only a null value is refused. A null afterItem goes on to InsertElement, which
			// decides what it means.
			if ((list == null) || (value == null))
				return;

			list.InsertElement(afterItem, value);
		}

		[ActionAttr("SwapListItems_DescriptionKey")]
		public static void SwapListItems([ActionParam("SwapListItems_list_desc")] AseListVar list, [ActionParam("SwapListItems_item1_desc")] object item1, [ActionParam("SwapListItems_item2_desc")] object item2)
		{
			// A swap needs both items, so any null makes the call do nothing.
			if ((list == null) || (item1 == null) || (item2 == null))
				return;

			list.SwapElements(item1, item2);
		}

		[ActionAttr("ShuffleListItems_DescriptionKey")]
		public static void ShuffleListItems(AseContext context, [ActionParam("ShuffleListItems_list_desc")] AseListVar list)
		{
			if (list == null)
				return;

			list.ShuffleElements(context);
		}

		[ActionAttr("GetTableLength_DescriptionKey")]
		public static double GetTableLength([ActionParam("GetTableLength_table_desc")] AseTableVar table)
		{
			return (table != null) ? table.Count : 0;
		}

		[ActionAttr("GetNumberTableColumns_DescriptionKey")]
		public static double GetNumberTableColumns([ActionParam("GetNumberTableColumns_table_desc")] AseTableVar table)
		{
			return (table != null) ? table.GetNumColumns() : 0;
		}

		[ActionAttr("GetTableColumns_DescriptionKey")]
		public static AseListVar GetTableColumns([ActionParam("GetTableColumns_table_desc")] AseTableVar table)
		{
			return (table != null) ? table.GetColumnNamesList() : null;
		}

		[ActionAttr("IsTableRowEmpty_DescriptionKey")]
		public static bool IsTableRowEmpty([ActionParam("IsTableRowEmpty_table_desc")] AseTableVar table, [ActionParam("IsTableRowEmpty_row_desc")] object row)
		{
			if (table == null)
				return false;

			return table.IsRowEmpty(row);
		}

		[ActionAttr("GetNumberTableEntries1_DescriptionKey")]
		public static double GetNumberTableEntries([ActionParam("GetNumberTableEntries1_table_desc")] AseTableVar table)
		{
			// Counts with stopAtFirstEmpty set to true.
			return GetNumberTableEntries(table, true);
		}

		[ActionAttr("GetNumberTableEntries2_DescriptionKey")]
		public static double GetNumberTableEntries([ActionParam("GetNumberTableEntries2_table_desc")] AseTableVar table, [ActionParam(ActionParamType.Bool, "GetNumberTableEntries2_stopAtFirstEmpty_desc")] bool stopAtFirstEmpty)
		{
			return (table != null) ? table.NumValidRows(stopAtFirstEmpty) : 0;
		}

		[ActionAttr("DeleteTableRow_DescriptionKey")]
		public static void DeleteTableRow([ActionParam("DeleteTableRow_table_desc")] AseTableVar table, [ActionParam("DeleteTableRow_row_desc")] object row)
		{
			if (table == null)
				return;

			table.DeleteRow(row);
		}

		[ActionAttr("InsertTableRow2_DescriptionKey")]
		public static void InsertTableRow([ActionParam("InsertTableRow2_table_desc")] AseTableVar table, [ActionParam("InsertTableRow2_rowAfter_desc")] object rowAfter)
		{
			if (table == null)
				return;

			table.InsertRow(rowAfter);
		}

		[ActionAttr("InsertTableRow3_DescriptionKey")]
		public static void InsertTableRow([ActionParam("InsertTableRow3_table_desc")] AseTableVar table, [ActionParam("InsertTableRow3_rowAfter_desc")] object rowAfter, [ActionParam("InsertTableRow3_list_desc")] AseListVar list)
		{
			if ((table == null) || (list == null))
				return;

			table.InsertRow(rowAfter, list);
		}

		[ActionAttr("InsertTableRowV_DescriptionKey")]
		public static void InsertTableRow([ActionParam("InsertTableRowV_table_desc")] AseTableVar table, [ActionParam("InsertTableRowV_rowAfter_desc")] object rowAfter, [ActionParam("InsertTableRowV_columnValues_desc")] object[] columnValues)
		{
			if ((table == null) || (columnValues == null))
				return;

			table.InsertRow(rowAfter, columnValues);
		}

		[ActionAttr("AddTableColumn_DescriptionKey")]
		public static void AddTableColumn([ActionParam("AddTableColumn_table_desc")] AseTableVar table, [ActionParam("AddTableColumn_name_desc")] string name)
		{
			if ((table == null) || String.IsNullOrEmpty(name))
				return;

			table.AddColumn(name);
		}

		[ActionAttr("SwapTableRows_DescriptionKey")]
		public static void SwapTableRows([ActionParam("SwapTableRows_table_desc")] AseTableVar table, [ActionParam("SwapTableRows_row1_desc")] object row1, [ActionParam("SwapTableRows_row2_desc")] object row2)
		{
			if ((table == null) || (row1 == null) || (row2 == null))
				return;

			table.SwapRows(row1, row2);
		}

		[ActionAttr("ShuffleTableRows_DescriptionKey")]
		public static void ShuffleTableRows(AseContext context, [ActionParam("ShuffleTableRows_table_desc")] AseTableVar table)
		{
			if (table == null)
				return;

			table.ShuffleRows(context);
		}

		[ActionAttr("FindTableRow_DescriptionKey")]
		public static double FindTableRow(AseContext context, [ActionParam("FindTableRow_table_desc")] AseTableVar table, [ActionParam("FindTableRow_searchColumn_desc")] object searchColumn, [ActionParam("FindTableRow_searchValue_desc")] object searchValue)
		{
			// A null table gives 0, the same result the search itself returns as a number.
			return (table != null) ? table.FindRow(context, searchColumn, searchValue) : 0;
		}

		[ActionAttr("FindTableValue_DescriptionKey")]
		public static object FindTableValue(AseContext context, [ActionParam("FindTableValue_table_desc")] AseTableVar table, [ActionParam("FindTableValue_searchColumn_desc")] object searchColumn, [ActionParam("FindTableValue_searchValue_desc")] object searchValue, [ActionParam("FindTableValue_resultColumn_desc")] object resultColumn)
		{
			// A null table gives a boxed 0 rather than null, so callers see a number.
			return (table != null) ? table.FindValue(context, searchColumn, searchValue, resultColumn) : 0;
		}

		[ActionAttr("NewShuffleList_DescriptionKey")]
		public static AseListVar NewShuffleList(AseContext context, [ActionParam("NewShuffleList_numItems_desc")] int numItems)
		{
			return AseListVar.NewShuffleList(context, numItems);
		}

		[ActionAttr("NewTable0_DescriptionKey")]
		public static AseTableVar NewTable()
		{
			return new AseTableVar();
		}

		[ActionAttr("NewTableV_DescriptionKey")]
		public static AseTableVar NewTable([ActionParam("NewTableV_colNames_desc")] params object[] colNames)
		{
			return new AseTableVar(colNames);
		}

		/// <summary>
		/// Requests pushed by NewPageFromTemplate are popped last-in first-out, so the newest
		/// request comes out first.
		/// </summary>
		private static Stack<NewPageFromTemplateData> _newPageFromTemplateStack = new Stack<NewPageFromTemplateData>();
		[ActionAttr(true)]
		public static void NewPageFromTemplateStackClear()
		{
			_newPageFromTemplateStack.Clear();
		}

		[ActionAttr(true)]
		public static NewPageFromTemplateData NewPageFromTemplateStackPop()
		{
			// Stack.Pop throws InvalidOperationException on an empty stack, so callers check
			// NewPageFromTemplateStackCount first.
			return _newPageFromTemplateStack.Pop();
		}

		[ActionAttr(true)]
		public static int NewPageFromTemplateStackCount
		{
			get
			{
				return _newPageFromTemplateStack.Count;
			}
		}

		[ActionAttr("NewPageFromTemplate_DescriptionKey")]
		public static void NewPageFromTemplate(AseContext context, [ActionParam("NewPageFromTemplate_templatePagePathAndName_desc")] string templatePagePathAndName, [ActionParam("NewPageFromTemplate_newPagePath_desc")] string newPagePath, [ActionParam("NewPageFromTemplate_newPageName_desc")] string newPageName, [ActionParam("NewPageFromTemplate_variableValue_desc")] object variableValue)
		{
			// When the action is unsupported, nothing is logged or pushed.
			if (!AseType.IsActionSupported(null, "NewPageFromTemplate"))
				return;

			string varValueStr = "NULL";
			if (variableValue != null)
			{
				// A text such as "(Int32) '42'", cut to its first 60 characters plus "..." so that
				// long values stay readable in the debug line.
				varValueStr = "(" + variableValue.GetType().Name + ") '" + variableValue + "\'";
				if ((varValueStr != null) && (varValueStr.Length > 60))
					varValueStr = varValueStr.Substring(0, 60) + "...";
			}
			// Printing depends on an attached debugger, but the push below happens either way.
			DbPrint(context, String.Format("NewPageFromTemplate( templatePagePathAndName:'{0}' newPagePath:'{1}' newPageName:'{2}' variableValue:{3})"
					, templatePagePathAndName, newPagePath, newPageName, varValueStr));
			// Stores the raw variableValue, not the shortened text used for the log.
			_newPageFromTemplateStack.Push(new NewPageFromTemplateData(templatePagePathAndName, newPagePath, newPageName, variableValue));
		}

		[ActionAttr("DbPrint_DescriptionKey")]
		public static void DbPrint(AseContext context, [ActionParam("DbPrint_value_desc")] string value)
		{
			// Without a context or debugger the message is dropped silently.
			if (context != null && context.Debugger != null)
				context.Debugger.DebugPrint(value);
		}

		[ActionAttr("DbBreak_DescriptionKey")]
		public static void DbBreak(AseContext context)
		{
			// Breaking also requires a power user, while DbPrint works for anyone who has a
			// debugger attached.
			// Without the user data (EngineFuncs.PowerUser.cs) nobody counts as a power user.
			bool isPowerUser = false;
			GetIsPowerUser(ref isPowerUser);
			if (context != null && context.Debugger != null && isPowerUser)
				context.Debugger.BreakScriptExecution();
		}

		/// <summary>
		/// Implementing parts set the flag through the ref argument. If no part implements it, C#
		/// drops the call and the caller's false stands.
		/// </summary>
		static partial void GetIsPowerUser(ref bool isPowerUser);

		#endregion
	}
}
