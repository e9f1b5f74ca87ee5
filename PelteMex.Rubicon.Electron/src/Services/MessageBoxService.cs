/*
 * Shows message boxes through a callback provided by the host. Every Show overload goes to DoShow.
 * DoShow refuses to run on the JavaScript thread, sends the text, caption and options to the host,
 * and blocks until the answer arrives. It then maps the returned string to a DialogReturn, with a
 * fallback when the string does not parse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Diagnostics;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("MessageBoxServiceConfig")]
  [IOCReady]
  internal class MessageBoxService : IMessageBoxService
  {
    // We need to cache the function provided by the host in the constructor: see https://github.com/electron/edge-js/issues/8
    private readonly Func<object, Task<object>> _show;

    public MessageBoxService(IDictionary<string, object> parameters)
    {
      _show = (Func<object, Task<object>>)parameters["Show"];
    }


    public DialogReturn Show(string text)
    {
      return DoShow(text);
    }

    public DialogReturn Show(string text, string caption)
    {
      return DoShow(text, caption);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons)
    {
      return DoShow(text, caption, buttons);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons, string[] customButtonLabels)
    {
      // customButtonLabels is passed by name so that it binds to the params array while icon and
      // defaultButton stay null.
      return DoShow(text, caption, buttons, customButtonLabels: customButtonLabels);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      return DoShow(text, caption, buttons, icon);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
      MessageBoxDefaultButton defaultButton)
    {
      return DoShow(text, caption, buttons, icon, defaultButton);
    }

    /// <summary>
    /// Parameters left null are still sent, so the host receives the same six-field object whatever
    /// overload was called.
    /// </summary>
    public DialogReturn DoShow(string text, string caption = null, MessageBoxButtons? buttons = null, MessageBoxIcon? icon = null,
      MessageBoxDefaultButton? defaultButton = null, params string[] customButtonLabels)
    {
      ValidateMessageBoxCall(text);

      // ExecuteUntilComplete blocks here until the host callback finishes, and the check above
      // keeps this wait off the JavaScript thread.
      var res = (string)ExecutionContext.ExecuteUntilComplete(JsCallbackContext.RunCallback(()
          => _show(new
          {
            text, caption, buttons, icon, defaultButton, customButtonLabels
          })));

      // The comparison is case-sensitive and also accepts numeric strings, while a null or
      // unrecognised reply falls through to the fallbacks below.
      if (Enum.TryParse<DialogReturn>(res, out var result))
      {
        return result;
      }
      
      // When the reply cannot be parsed, a Yes/No box counts as No and every other box counts as
      // Cancel.
      if (buttons == MessageBoxButtons.YesNo)
      {
        return DialogReturn.NO;
      }

      return DialogReturn.CANCEL;
    }

    /// <summary>
    /// The text is not inspected. The method throws only when the current context reports the
    /// JavaScript thread, and a null context passes.
    /// </summary>
    private void ValidateMessageBoxCall(string text)
    {
      var context = ExecutionContext.Current;
      if (context?.IsJsThread == true)
      {
        throw new InvalidOperationException("Cannot show a message box from the javascript thread");
      }
    }
  }
}
