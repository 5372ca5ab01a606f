namespace Core.Security
{
    /// <summary>A region's settings, logo and title.</summary>
    public abstract class IRegionCofing
    {
        public abstract string Get(string item, string def);
        public abstract string Logo();
        public abstract string Title();
    }

    /// <summary>Answers the security:// events (certificates, digital envelopes).</summary>
    public abstract class IEncryptor
    {
        public abstract bool accept();
        public abstract void SecurityEventReceived(string obj);
    }
}
