/*
 * Registers the library's services in a dependency injection container: each data sink type and
 * each message type as a singleton under its interface, plus the shared notifier, crypto, socket
 * client and wedge. The two settings helpers register a file-backed wrapper for a settings type
 * and then expose its Value as the type itself, so consumers can depend on either.
 */
using DBWedgeLib.Crypto;
using DBWedgeLib.DataSinks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Messages;
using DBWedgeLib.Models;
using Microsoft.Extensions.DependencyInjection;

namespace DBWedgeLib
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddDBWedgeLib(this IServiceCollection services)
        {
            // Each type is added under IDataSink, so resolving IEnumerable<IDataSink> yields one
            // singleton of every sink type.
            foreach (var sourceType in DataSinkFactory.GetAllDataSinkTypes())
            {
                services.AddSingleton(typeof(IDataSink), sourceType);
            }

            services.AddSingleton<MessageFactory>();
            foreach (var messageType in MessageFactory.GetAllMessageTypes())
            {
                services.AddSingleton(typeof(IMessage), messageType);
            }

            services.AddSingleton<IChangeNotifier, ChangeNotifier>();
            services.AddSingleton<STOCrypto>();
            services.AddSingleton<WebsocketClient>();
            services.AddSingleton<IDBWedge, DBWedge>();

            return services;
        }

        public static void ConfigurePersistentSettings<T>(
            this IServiceCollection services,
            string filePath
        )
            where T : class, ISettings, new()
        {
            services.AddSingleton(provider =>
                new PersistentSettings<T>(new T(), filePath));

            // Resolved through the wrapper singleton, so T is read from its Value once and then
            // cached for the container's lifetime.
            services.AddSingleton(cfg =>
                cfg.GetService<PersistentSettings<T>>()!.Value);
        }

        public static void ConfigureEncryptedSettings<T>(
            this IServiceCollection services,
            string filePath
        )
            where T : class, ISettings, new()
        {
            services.AddSingleton(provider =>
                new EncryptedSettings<T>(new T(), filePath));

            services.AddSingleton(cfg =>
                cfg.GetService<EncryptedSettings<T>>()!.Value);
        }
    }
}
