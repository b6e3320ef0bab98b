// Stand-in for Autofac.Configuration (not served): a module that registers the components that a
// configuration (a JSON file) lists, in that package's layout. Only what the console's files use:
//   "components": [ { "type": "<type, assembly>", "services": [ { "type": "<type, assembly>" } ],
//                     "instanceScope": "single-instance" | "per-lifetime-scope" | "per-dependency",
//                     "parameters": { "<constructor parameter>": <value> },
//                     "properties": { "<property>": <value> } } ]
// A component without services is registered as itself; values are converted to the parameter's
// or property's type with its type converter.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Autofac.Configuration
{
    public class ConfigurationModule : Module
    {
        private readonly IConfiguration _configuration;

        public ConfigurationModule(IConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        protected override void Load(ContainerBuilder builder)
        {
            foreach (var component in _configuration.GetSection("components").GetChildren())
            {
                var type = Type.GetType(component["type"], true);
                var registration = builder.RegisterType(type);
                var services = component.GetSection("services").GetChildren().Select(s => Type.GetType(s["type"], true)).ToArray();
                registration = services.Length == 0 ? registration.AsSelf() : registration.As(services);

                foreach (var parameter in component.GetSection("parameters").GetChildren())
                {
                    var name = parameter.Key;
                    var value = parameter.Value;
                    registration = registration.WithParameter(
                        (p, c) => string.Equals(p.Name, name, StringComparison.Ordinal),
                        (p, c) => Convert(value, p.ParameterType));
                }

                foreach (var property in component.GetSection("properties").GetChildren())
                {
                    var info = type.GetProperty(property.Key, BindingFlags.Instance | BindingFlags.Public)
                        ?? throw new InvalidOperationException($"{type} has no property {property.Key}.");
                    registration = registration.WithProperty(property.Key, Convert(property.Value, info.PropertyType));
                }

                switch ((component["instanceScope"] ?? string.Empty).Replace("-", string.Empty).ToLowerInvariant())
                {
                    case "singleinstance":
                        registration.SingleInstance();
                        break;
                    case "perlifetimescope":
                        registration.InstancePerLifetimeScope();
                        break;
                    default:
                        registration.InstancePerDependency();
                        break;
                }
            }
        }

        private static object Convert(string value, Type type)
        {
            return value == null ? null : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}
