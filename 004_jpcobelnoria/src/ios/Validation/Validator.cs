/*
 * Checks and repairs device records. A device passes when its stored hash equals DeviceIO.Hash of
 * its UUID and when the logger verifies its tag. The ValidateAll methods stop at the first failing
 * device and return true for an empty list. RepairAll visits every device and writes a repair log
 * under the given user's name only for tags that fail verification.
 */
using System.Collections.Generic;

using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.logging;

namespace jp.co.belnoria.ios.Validation
{
    public class Validator
    {
        public static bool ValidateHash(IDeviceInfo dev)
        {
            if (dev.Hash != DeviceIO.Hash(dev.UUID))
                return false;
            return true;
        }

        public static bool ValidateLog(IDeviceInfo dev)
        {
            LoggerFactory factLog = LoggerFactory.newFactory();
            Logger mana = factLog.newLogger();
            return mana.Verify(dev.Tag);
        }

        public static bool ValidateAllHash()
        {
            DeviceManagerFactory fact = DeviceManagerFactory.newFactory();
            IDeviceManager mana = fact.newManager();
            foreach (var one in mana.List())
            {
                if (!ValidateHash(one))
                    return false;
            }
            return true;
        }

        public static bool ValidateAllLog()
        {
            DeviceManagerFactory fact = DeviceManagerFactory.newFactory();
            IDeviceManager mana = fact.newManager();
            foreach (var one in mana.List())
            {
                if (!ValidateLog(one))
                    return false;
            }
            return true;
        }

        public static bool Repair(IDeviceInfo dev, IUserInfo user)
        {
            LoggerFactory fact = LoggerFactory.newFactory();
            Logger logger = fact.newLogger();
            // Repair writes the log without verifying the tag first.
            return logger.WriteRepairLog(dev.Tag, user.Name);
        }

        public static bool RepairAll(IUserInfo user)
        {
            bool ret = true;
            LoggerFactory fact_log = LoggerFactory.newFactory();
            Logger logger = fact_log.newLogger();
            DeviceManagerFactory fact_mana = DeviceManagerFactory.newFactory();
            IDeviceManager mana = fact_mana.newManager();

            foreach(var one in mana.List())
            {
                bool verify = logger.Verify(one.Tag);
                // Short-circuit evaluation means a verified device is never written. A failed
                // write sets the result to false, but the loop continues, so one bad device does
                // not stop the rest.
                if (!verify && !logger.WriteRepairLog(one.Tag, user.Name))
                {
                    ret = false;
                }
            }
            return ret;
        }
    }
}
