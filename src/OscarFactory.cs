using System.Data.Common;
using System.Reflection;
using System.Security;

namespace System.Data.OscarClient
{
    ///<summary>
    /// The .NET Data Provider factory for Oscar.
    ///</summary>
    [Serializable]
    public sealed class OscarFactory : DbProviderFactory, IServiceProvider
    {
        private static Type _dbProviderServicesType;
        private static object _oscarServices;
        
        /// <summary>
        /// Gets an instance of the <see cref="OscarFactory"/>.  This
        /// can be used to retrieve strongly typed data objects.
        /// </summary>
        public static readonly OscarFactory Instance;

        static OscarFactory()
        {
            Instance = new OscarFactory();
            // The type is looked up by its full assembly-qualified name with throwOnError false.
            // If that assembly cannot be loaded the field stays null, and GetService returns null
            // for every request.
            _dbProviderServicesType = Type.GetType("System.Data.Common.DbProviderServices, System.Data.Entity, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",throwOnError: false);

        }

        /// <summary>
        /// Gets the requested service, if implemented.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            // Only the DbProviderServices type resolved above is answered. Every other service
            // type gets null.
            if (_dbProviderServicesType != null && serviceType == _dbProviderServicesType)
            {
                return GetOscarProviderServicesInstance();
            }

            return null;
        }
        
        private object GetOscarProviderServicesInstance()
        {
            // A null result is not cached, so each call retries the lookup until the provider
            // assembly loads. There is no lock, so two threads may both resolve it and assign the
            // same static value.
            if (_oscarServices == null)
            {
                var type = Type.GetType("OscarEntityFrameworkProvider.OscarProviderServices, OscarEntityFrameworkProvider, Version=1.0.1.0, Culture=neutral, PublicKeyToken=9a875100e271928d",throwOnError: false);
                if (type != null)
                {
                    // The service instance is read from a static field named "Instance" on the
                    // provider type.
                    _oscarServices = type.GetField(
                        "Instance",
                        BindingFlags.Instance |
                        BindingFlags.NonPublic |
                        BindingFlags.Static).GetValue(null);
                }
            }

            return _oscarServices;
        }

        ///<summary>
        /// Returns true as this provider supports the DataSourceEnumerator class.
        ///</summary>
        public override bool CanCreateDataSourceEnumerator
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a new <see cref="OscarCommand"/> object.
        /// </summary>
        /// <returns>A new OscarCommand object.</returns>
        public override DbCommand CreateCommand()
        {
            return new OscarCommand();
        }

        /// <summary>
        /// Gets a new <see cref="OscarCommandBuilder"/> object.
        /// </summary>
        /// <returns>A new OscarCommandBuilder object.</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new OscarCommandBuilder();
        }

         

        /// <summary>
        /// Gets a new <see cref="OscarConnection"/> object.
        /// </summary>
        /// <returns>A new OscarConnection object.</returns>
        public override DbConnection CreateConnection()
        {
            return new OscarConnection();
        }

        /// <summary>
        /// Gets a new <see cref="OscarConnectionStringBuilder"/> object.
        /// </summary>
        /// <returns>A new OscarConnectionStringBuilder object.</returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new OscarConnectionStringBuilder();
        }

        /// <summary>
        /// Gets a new <see cref="OscarDataAdapter"/> object.
        /// </summary>
        /// <returns>A new OscarDataAdapter object.</returns>
        public override DbDataAdapter CreateDataAdapter()
        {
            return new OscarDataAdapter();
        }

        /// <summary>
        /// Gets a new <see cref="OscarParameter"/> object.
        /// </summary>
        /// <returns>A new OscarParameter object.</returns>
        public override DbParameter CreateParameter()
        {
            return new OscarParameter();
        }

    }
}
