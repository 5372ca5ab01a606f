using Prism.Events;

namespace Core.Events
{
    /// <summary>data:// URLs: sections, projects and downloads.</summary>
    public class DataEvent : PubSubEvent<string> { }

    /// <summary>oauth:// URLs: login.</summary>
    public class OauthEvent : PubSubEvent<string> { }

    /// <summary>update:// URLs: the program's update check.</summary>
    public class UpgradeEvent : PubSubEvent<string> { }

    /// <summary>security:// URLs: certificates, envelopes and signatures.</summary>
    public class SecurityEvent : PubSubEvent<string> { }
}
