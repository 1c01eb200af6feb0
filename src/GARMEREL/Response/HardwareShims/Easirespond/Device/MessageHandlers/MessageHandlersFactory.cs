/*
 * Builds one instance of every concrete IMessageHandler type in this assembly that has a public
 * parameterless constructor, found by reflection. The query is lazy, so each enumeration creates
 * fresh instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers
{
    public static class MessageHandlersFactory
    {
        public static IEnumerable<IMessageHandler> GetHandlers()
        {
            return
                from type in typeof (MessageHandlersFactory).Assembly.GetTypes()
                where !type.IsAbstract 
                where typeof (IMessageHandler).IsAssignableFrom(type) 
                where type.GetConstructor(Type.EmptyTypes) != null 
                select (IMessageHandler) Activator.CreateInstance(type);
        }
    }
}
