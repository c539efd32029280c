/*
 * A master device of a deploy set, stored under the Deploy folder.
 */
using System;

namespace jp.co.belnoria.ios.device
{
	/// <summary>
	/// Deploy配下の端末(展開セットのマスター端末)
	/// </summary>
	[Serializable()]
	public class DeployDevice : RestorePointDeviceInfo
	{
		public DeployDevice(string uuid, string mgr) : base(uuid, mgr, "Deploy")
		{
		}
	}
}
