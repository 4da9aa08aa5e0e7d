using DBWedgeLib.DataSinks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Messages;
using DBWedgeLib.Models;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DBWedgeLib
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddDBWedgeLib(this IServiceCollection services)
        {
            // Every data sink type is registered under IDataSink, so resolving
            // IEnumerable<IDataSink> returns all of them.
            foreach (Type type in DataSinkFactory.GetAllDataSinkTypes())
            {
                services.AddSingleton(typeof(IDataSink), type);
            }

            services.AddSingleton<MessageFactory>();
            foreach (Type type in MessageFactory.GetAllMessageTypes())
            {
                services.AddSingleton(typeof(IMessage), type);
            }

            services.AddSingleton<IChangeNotifier, ChangeNotifier>();
            services.AddSingleton<Crypto.STOCrypto>();
            services.AddSingleton<WebsocketClient>();
            // DBWedge needs a WedgeSettings registration, which comes from
            // ConfigurePersistentSettings or ConfigureEncryptedSettings; without one it cannot be
            // resolved.
            services.AddSingleton<IDBWedge, DBWedge>();

            return services;
        }

        public static void ConfigurePersistentSettings<T>(this IServiceCollection services, string filePath) where T : class, ISettings, new()
        {
            // The file is read the first time the settings are resolved, not when they are
            // registered.
            services.AddSingleton(provider => new PersistentSettings<T>(new T(), filePath));
            // T is resolved through the wrapper's Value, so everyone shares the deserialized
            // instance that saves itself on change.
            services.AddSingleton(cfg => cfg.GetService<PersistentSettings<T>>().Value);
        }

        public static void ConfigureEncryptedSettings<T>(this IServiceCollection services, string filePath) where T : class, ISettings, new()
        {
            services.AddSingleton(provider => new EncryptedSettings<T>(new T(), filePath));
            services.AddSingleton(cfg => cfg.GetService<EncryptedSettings<T>>().Value);
        }
    }
}
