/*
 * Shows a popup menu through the host and runs the command the user chose. ShowPopupMenu sends the
 * menu and location and blocks for the host's reply. It converts the reply to a command string and
 * passes any non-null command to a PopupMenuHandler built from the same menu and location.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("PopupMenuServiceConfig")]
  [IOCReady]
  public class PopupMenuService: IPopupMenuService
  {
    private readonly Func<object, Task<object>> _showPopupMenu;
    private readonly JsValueConverter _valueConverter;

    public PopupMenuService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
    {
      _showPopupMenu = (Func<object, Task<object>>)parameters["ShowPopupMenu"];
      _valueConverter = valueConverter;
    }

    public void ShowPopupMenu(PopupMenu menu, AtomPoint location)
    {
      // On the JavaScript thread the call returns without showing anything, because the code below
      // blocks while waiting for the host's answer.
      if (ExecutionContext.Current?.IsJsThread == true)
      {
        return;
      }
      
      var result = JsCallbackContext.RunCallback(() => _showPopupMenu(new
      {
        Menu = menu, Location = location
      }.ToJsValue()));

      // result.Result blocks until the host replies, and a null string means there is no command
      // to run.
      var command = _valueConverter.ConvertTo<string>(result.Result);

      if (command != null)
      {
        // A new handler is built for each command, using the same menu and location that were sent
        // to the host.
        new PopupMenuHandler(menu, location).InvokeCommand(command);
      }
    }
  }
}
