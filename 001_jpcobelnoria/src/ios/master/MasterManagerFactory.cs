using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.ios.master
{
    /// <summary>The factory of the deploy sets, whose Current is the master set selected last.</summary>
    public abstract class MasterManagerFactory : BackupDataManagerFactory
    {
        public static MasterManagerFactory newFactory()
        {
            return (MasterManagerFactory)BackupDataManagerFactory.newFactory("Deploy");
        }
    }
}
