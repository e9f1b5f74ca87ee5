/*
 * Immutable pair of a reflected event and a delegate, held together as one value.
 */
using System;
using System.Reflection;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;

public class EventHandlerInfo
{
	public EventInfo EventInfo { get; }
	public Delegate  EventDelegate { get; }

	public EventHandlerInfo(EventInfo eventInfo, Delegate eventDelegate)
	{
		EventInfo = eventInfo;
		EventDelegate = eventDelegate;
	}
}
