/*
 * Finds every concrete class that implements IDataSink by scanning the types of all assemblies
 * loaded in the current application domain.
 */
using DBWedgeLib.Infrastructure;
using Microsoft.Extensions.Logging;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DBWedgeLib.DataSinks
{
    internal class DataSinkFactory
    {
        /// <summary>
        /// Only interfaces are excluded, so abstract classes pass the filter, and assemblies that
        /// are not yet loaded are not seen.
        /// </summary>
        public static IEnumerable<Type> GetAllDataSinkTypes()
        {
            var baseType = typeof(IDataSink);

            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => baseType.IsAssignableFrom(p) && !p.IsInterface);
        }
    }
}
