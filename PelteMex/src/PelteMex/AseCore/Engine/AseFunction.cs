/*
 * Wraps one reflected method so the script engine can test whether a list of script values fits it
 * and then call it. The constructor reads the method's ActionAttr and ActionParam attributes into
 * the inherited parameter, return and category fields, adding a leading parameter slot when an
 * instance method has no bound owner object so the first script value becomes the call target.
 * IsMatch checks each value against the formal types through the context's conversion rules, and
 * Execute repeats those conversions to build the real argument array, packs extra values into a
 * params array and invokes the method. Task results are turned into a Task of object so awaited
 * values reach the caller.
 */
using PelteMex.AseCore.Base;
using PelteMex.AseActionCommon;

using System;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;

namespace PelteMex.AseCore.Engine
	{
	public class AseFunction : AseFunctionInfo
		{
		protected AseFunctionTableItem _owner;

		protected MethodInfo _info;

        public override string Name { get { return _owner.Name; } }
		
		// Make sure to check for duplicates already
		protected internal AseFunction(AseFunctionTableItem owner, object ownerObj, Type ownerType, MethodInfo info,
			ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
			{
			_owner = owner;
			_ownerObj = ownerObj;
			_ownerType = ownerType;
			_info = info;
			// True for an instance method registered by type rather than by object; Execute then
			// takes the target from the first script value.
			_implicitThis = (ownerObj == null && !info.IsStatic);

			if (attr != null)
				_tag = attr.Tag;
			else
				_tag = 0;

			// Categories come from the class attribute unless the member attribute sets a non-zero
			// value, which replaces them rather than adding to them.
			ActionCategory memCat = (ownerAttr != null) ? (ActionCategory)ownerAttr.Categories : (ActionCategory)0;

			if (attr != null)
				{
				_descriptionKey = attr.DescriptionKey;
				if (attr.Categories != (ActionCategory)0)
					memCat = attr.Categories;
				}

			object[] retAttrs = info.ReturnTypeCustomAttributes.GetCustomAttributes(typeof(ActionParam), false);

			Type returnType = info.ReturnType;
			// Async methods are described by their awaited type: Task becomes void and Task<T>
			// becomes T.
			if (returnType == typeof(Task))
				returnType = typeof(void);
			else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
				returnType = returnType.GetGenericArguments()[0];

			_returnParam = CreateParam(returnType, "object", null, resMngr, retAttrs);

			GetParamTypes(ownerType, info, ownerAttr, resMngr);

			_categories = memCat;
			}

		public override string GetTypeName(Type type)
			{
			return _owner.FunctionTable.Engine.GetTypeName(type);
			}

		public bool IsMatch(AseContext context, object[] paramVals)
			{
			Type valType;

			if (!CheckLength(paramVals.Length))
				return false;

			int numParams = _params.Length;

			if (_isVarArg)
				numParams--;

			int idxParams = 0;
			int idxVals = 0;

			// Only formal parameters before a params array are checked; any extra values bound for
			// that array are accepted as they are.
			while (idxParams < numParams)
				{
				// A leading AseContext parameter is filled by Execute, not by the script, so it is
				// skipped here without consuming a value; it sits at slot 1 when slot 0 holds the
				// implicit target.
				if (_isContextFunc && ((_implicitThis && idxParams == 1) || (!_implicitThis && idxParams == 0)))
					{
					idxParams++;
					continue;		// Skip context - Not passed in
					}
				
				Type type = _params[idxParams].Type;

				// A null value is checked as object, leaving CanConvertType to decide whether null
				// fits the formal type.
				if (paramVals[idxVals] == null)
					valType = typeof(object);           // KLUDGE
				else
					valType = paramVals[idxVals].GetType();

				if (!context.CanConvertType(paramVals[idxVals], valType, (_implicitThis && idxParams == 0), type))
					return false;

				idxVals++;
				idxParams++;
				}

			return true;
			}

		public Object Execute(AseContext context, object[] paramVals)
			{
			if (!CheckLength(paramVals.Length))
                {
                return null;
                }

			Object[] funcParams;
			Object ownerObj = _ownerObj;
			int idxParams;
			int idxVals;
			int thisOffset;
			int len = _params.Length;					// Called when actual length == formal length
			int valLen = paramVals.Length;				// Called when actual length >= formal length - 1
			int numFormalParams = len;
            int lastParam = len;                        // Formal params to call with - For VARARG

			if (_isVarArg)
				numFormalParams--;

			idxParams = 0;
			idxVals = 0;

			try
				{
				if (_implicitThis)
					{
					// The target is converted with the this flag set and removed from the count of
					// formal slots, so later slots are read at idxParams + thisOffset.
					ownerObj = context.ConvertType(paramVals[0], paramVals[0] == null ? _params[0].Type : paramVals[0].GetType(),
						true, _params[0].Type);
					idxVals++;
					numFormalParams--;
					lastParam--;
					}

				thisOffset = idxVals;

				// When there is no implicit target, no params array and no context, the caller's
				// array is used directly, so the converted values are written back into it.
				if (numFormalParams == len && !_isContextFunc)
					funcParams = paramVals;
				else
					funcParams = new Object[lastParam];

				idxParams = 0;

				while (idxParams < numFormalParams)
					{
					if (_isContextFunc && idxParams == 0)		// KLUDGE - Interesting idea to use _ExecutionContext context
						funcParams[idxParams] = context;
					else
						{
						bool isThis = false;
						ActionParam attr = _params[idxParams + thisOffset].Attribute;
						if (attr != null)
							isThis = (attr.ParamType == ActionParamType.This);

						funcParams[idxParams] = context.ConvertType(paramVals[idxVals],
							paramVals[idxVals] == null ? _params[idxParams + thisOffset].Type : paramVals[idxVals].GetType(), isThis,
							_params[idxParams + thisOffset].Type);		// Null val fakes out IsMatch
						idxVals++;
						}

					idxParams++;
					}

				// Example: for an instance method Foo(int a, params object[] rest) with an
				// implicit target and five values, _params has three slots, numFormalParams drops
				// to 1, thisOffset is 1, value 1 is converted to int, and values 2 to 4 go
				// unconverted into a three-item array placed in the last argument.
				if (_isVarArg)
					{
					int j = 0;
					int varParams = valLen - thisOffset - numFormalParams;		// Number of additional vals

					if (_isContextFunc)
						varParams++;

					object[] varArr = new object[varParams];

					while (idxVals < valLen)
						{
						varArr[j] = paramVals[idxVals];
						j++;
						idxVals++;
						}

					funcParams[lastParam - 1] = varArr;
					}
				}
			catch
				{
				// Any conversion failure makes the call yield null rather than throw.
				return null;
				}

			try
				{
				// Check for static
				if (_implicitThis && ownerObj == null)
					return null;

				object result = _info.Invoke(ownerObj, funcParams);

				// Invoke returns the Task typed as object, so Result is read by reflection once it
				// has run to completion; a faulted or cancelled task gives null, and the
				// continuation is tied to the context's stopping token.
				Task task = result as Task;
				if (task != null)
					{
					return task.ContinueWith<object>(t =>
						{
						if (t.Status == TaskStatus.RanToCompletion)
							{
							PropertyInfo resultProp = t.GetType().GetProperty("Result");
							return resultProp != null ? resultProp.GetValue(t) : null;
							}

						return null;
						}, context.ContextStoppingToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
					}

				return result;
				}
			catch (TargetInvocationException ex)
				{
				// A failing action is reported, as an unknown one is, and the script goes on with
				// a null result.
				if (context.Debugger != null)
					context.Debugger.DebugPrint(string.Format("Action '{0}' failed: {1}", Name, (ex.InnerException ?? ex).Message));
				}
			catch (Exception)
				{
				}

			// Reached after either catch, so a method that throws gives the caller a null result.
			return null;
			}

		// Internal methods
		private void GetParamTypes(Type type, MethodInfo info,
			ActionAttr ownerAttr, ResourceManager resMngr)
			{
			var funcParams = info.GetParameters();
			int numFuncParams = funcParams.Length;

			if (numFuncParams > 0)
				{
				// Vararg and context status come from the last and first declared parameters only;
				// an AseContext anywhere else is treated as an ordinary parameter.
				_isVarArg = CheckIsVarArg(funcParams[numFuncParams - 1]);

				if (funcParams[0].ParameterType == typeof(AseContext)
                    || funcParams[0].ParameterType.IsSubclassOf(typeof(AseContext)))
					_isContextFunc = true;
				}

			// One extra slot at index 0 holds the implicit target, described by the declaring type
			// with the class attribute and any ActionParam on the method itself.
			_params = new AseParamInfo[numFuncParams + (_implicitThis ? 1 : 0)];

			int idx = 0;
			if (_implicitThis)
				{
				var attrs = info.GetCustomAttributes(typeof(ActionParam), false);
				_params[idx++] = CreateParam(type, "object", ownerAttr, resMngr, attrs);
				}

			for (int i = 0; i < numFuncParams; i++)
				{
				_params[idx++] = CreateParam(funcParams[i].ParameterType, funcParams[i].Name,
					null, resMngr, funcParams[i].GetCustomAttributes(typeof(ActionParam), false));
				}
			}

		private AseParamInfo CreateParam(Type type, string dfltName,
			ActionAttr ownerAttr, ResourceManager resMngr, Object[] attrs)
			{
			// Only the first ActionParam counts. Values from the parameter's own attribute replace
			// the class attribute's, even when they are null; a missing name then falls back to
			// dfltName, and the description key is swapped for its resource text, or null when
			// none is found.
			ActionParam attr = (attrs == null || attrs.Length == 0) ? null : (ActionParam)attrs[0];
			string nameOverride = null;
			string descriptionKey = null;

			if (ownerAttr != null)
				{
				nameOverride = ownerAttr.NameOverride;
				descriptionKey = ownerAttr.DescriptionKey;
				}
			if (attr != null)
				{
				nameOverride = attr.NameOverride;
				descriptionKey = attr.DescriptionKey;
				}
			if (nameOverride == null)
				nameOverride = dfltName;
			if (descriptionKey != null)
				descriptionKey = AseFunctionTable.GetResourceString(resMngr, descriptionKey, null);

			return new AseParamInfo(type, attr, nameOverride, descriptionKey);
			}

		// Only last function arg can be VARARG function
		private bool CheckIsVarArg(ParameterInfo param)
			{
			// True when the parameter was declared with the params keyword.
			object[] attrs = param.GetCustomAttributes(typeof(ParamArrayAttribute), false);
			return (attrs.Length > 0);
			}
		}
	}
