// Stand-in for AMP's SDK (ModuleShared): only the types and members that this module uses.
// Attributes keep a value only where a caller reads it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ModuleShared
{
    public abstract class SettingStore
    {
    }

    public abstract class SettingSectionStore
    {
    }

    public abstract class WebMethodsBase
    {
    }

    /// <summary>
    /// The module's application, as the panel hands it to selection sources.
    /// </summary>
    public interface IApplicationWrapper
    {
    }

    public static class SelectionSources
    {
        /// <summary>
        /// "0.0.0.0" and this machine's IPv4 addresses.
        /// </summary>
        public static IEnumerable<string> IPSelectionSource(object context, IApplicationWrapper app)
        {
            return new[] { "0.0.0.0" }.Concat(NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString()));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class WebSettingAttribute : Attribute
    {
        public string Name;

        public WebSettingAttribute(string name, string description, bool useCommonConfigNode = false, string postFix = null, string moduleProvisionSettingName = null, bool showValueImmediatelyOnClick = true, string randomValueSpecifier = null, string controlType = null)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ProvisionSettingAttribute : Attribute
    {
        public ProvisionSettingAttribute(string name, string settingType, int defaultValue = 0)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StringSelectionSourceAttribute : Attribute
    {
        public Type SourceType;
        public string MethodName;

        public StringSelectionSourceAttribute(Type sourceType, string methodName, bool showValueImmediatelyOnClick = true, bool storeIndex = false)
        {
            SourceType = sourceType;
            MethodName = methodName;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RelatedSettingAttribute : Attribute
    {
        public RelatedSettingAttribute(string settingName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReservedPortRangeAttribute : Attribute
    {
        public ReservedPortRangeAttribute(int range)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StoreEncryptedAttribute : Attribute
    {
        public StoreEncryptedAttribute(bool sendChangeEventsToTarget = true)
        {
        }
    }

    /// <summary>
    /// An enum setting written by name instead of by number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class WriteAsStringAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayNameAttribute : Attribute
    {
        public EnumDisplayNameAttribute(string displayName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JSONMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UserActionAttribute : Attribute
    {
        public UserActionAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RequiresPermissionsAttribute : Attribute
    {
        public RequiresPermissionsAttribute(object permission)
        {
        }
    }
}
