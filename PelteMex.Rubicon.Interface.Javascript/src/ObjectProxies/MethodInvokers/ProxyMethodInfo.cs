/*
 * Mutable holder for a single flag marking a proxied method as async.
 */
namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

public class ProxyMethodInfo
{
	public bool IsAsync { get; set; }
}
