/*
 * Dispatches incoming pipe messages to typed callbacks. Callbacks are grouped per message class in
 * a wrapper holding a multicast event; an incoming message's type string is matched against the
 * simple names of registered classes, converted by ClientResponseFactory, then passed to every
 * callback for that class.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Briredex.NodeIpcSharp;

namespace Briredex.Updater.Common.IPC
{
    public class IPCMessageHandler
    {
        private readonly Dictionary<Type, IpcEventWrapperBase> _messageHandlers = new Dictionary<Type, IpcEventWrapperBase>();

        /// <summary>
        /// The non-generic base lets one dictionary hold wrappers for many T; each subclass casts
        /// back to its own T in Invoke.
        /// </summary>
        private class IpcEventWrapperBase
        {
            public virtual void Invoke(IMessage message) { }
        }
        private class IpcEventWrapper<T> : IpcEventWrapperBase where T : IMessage
        {
            public IpcEventWrapper(IpcMessageCallback<T> appIpcMessageHandler)
            {
                AppIpcMessageHandlers += appIpcMessageHandler;
            }

            public override void Invoke(IMessage message)
            {
                AppIpcMessageHandlers?.Invoke(message as T);
            }

            public event IpcMessageCallback<T> AppIpcMessageHandlers;
        }

        public void RegisterIpcMessageHandler<T>(IpcMessageCallback<T> handler) where T : IMessage
        {
            // A later handler for the same type joins the existing event; adding the same delegate
            // twice makes it run twice.
            if (_messageHandlers.TryGetValue(typeof(T), out var eventWrapper))
            {
                (eventWrapper as IpcEventWrapper<T>).AppIpcMessageHandlers += handler;
                return;
            }
            _messageHandlers.Add(typeof(T), new IpcEventWrapper<T>(handler));
        }

        public void UnRegisterIpcMessageHandler<T>(IpcMessageCallback<T> handler) where T : IMessage
        {
            // Removing the last handler leaves the wrapper in place with a null event, which
            // Invoke skips through ?.; unknown types are ignored.
            if (_messageHandlers.TryGetValue(typeof(T), out var eventWrapper))
            {
                (eventWrapper as IpcEventWrapper<T>).AppIpcMessageHandlers -= handler;
            }
        }

        public void HandleMessage(NodeIpcMessage? message)
        {
            // Matching ignores case and namespace, so two registered classes with the same simple
            // name make SingleOrDefault throw; a null message or an unregistered type is dropped
            // without error.
            var messageType = _messageHandlers.Where(hkv => hkv.Key.Name.Equals(message?.type, StringComparison.OrdinalIgnoreCase)).Select(hkv => hkv.Key).SingleOrDefault();
            if (message == null || messageType == null)
                return;
            var messageObj = ClientResponseFactory.FactoryClientResponse(messageType, message);
            if (_messageHandlers.TryGetValue(messageType, out var messageHandler))
            {
                messageHandler?.Invoke(messageObj);
            }
        }
    }
}
