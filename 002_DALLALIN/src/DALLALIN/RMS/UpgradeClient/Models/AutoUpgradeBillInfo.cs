/*
 * Serializable record of one upgrade bill for a distributed package. It holds the versions before
 * and after, the package MD5, status codes, sync and run flags, and audit fields. The
 * UpgradeStatus codes in its comment match the values of Enums.UpgradeBillStatus. The Serializable
 * attribute still applies to the class, because the comment between them does not affect it.
 */
using System;
namespace DALLALIN.RMS.UpgradeClient.Models
{


	/// <summary>
	/// 实体类AutoUpgradeBillInfo
	/// <summary>
	[Serializable()]

	// 处理一个分发文件，整体性记录信息
	public class AutoUpgradeBillInfo
	{
		public AutoUpgradeBillInfo()
		{
		}

		#region Properties

	//单据Id
		public int UpgradeBillId { get; set; }

		public int BillId { get; set; }
	// 升级前的POS版本
		public string SourceVersion { get; set; }
	// 目标版本
		public string DestinationVersion { get; set; }
	// 子分支版本
		public string DestinationSubVersion { get; set; }
	//1-新单据，2-已审核，3-升级中,4-已完成  5：失败
		public int UpgradeStatus { get; set; }
	// 升级包的MD5
		public string UpgradePackerMd5 { get; set; }
	// 升级描述
		public string UpgradeDesc { get; set; }
	// 离线升级成功标识
		public string BillFlag { get; set; }
	// 执行失败原因
		public string FailedReason { get; set; }
		public int CreatedBy { get; set; }
	// 单据传输状态1-未传送，2-已传送，3-已接收
		public int SyncStatus { get; set; }
	public DateTime CreatedOn { get; set; }
	// 备注
		public string Remark { get; set; }
	//下载后立即执行SQL和DLL,0没有立即执行，1，已经立即执行
		public int DownCompleteRun { get; set; }
		#endregion
	}
}
