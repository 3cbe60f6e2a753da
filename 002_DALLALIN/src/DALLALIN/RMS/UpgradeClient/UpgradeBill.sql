-- 升级单据及其日志（UpgradeBill、UpgradeLogUpload 使用），建在门店数据库中
CREATE TABLE IF NOT EXISTS auto_upgrade_bill (
  upgrade_bill_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  bill_id INT NOT NULL,
  source_version VARCHAR(32) NOT NULL DEFAULT '',
  destination_version VARCHAR(32) NOT NULL DEFAULT '',
  destination_sub_version VARCHAR(32) NOT NULL DEFAULT '',
  upgrade_status INT NOT NULL DEFAULT 1,
  upgrade_packer_md5 VARCHAR(64) NOT NULL DEFAULT '',
  upgrade_desc VARCHAR(1024) NOT NULL DEFAULT '',
  bill_flag VARCHAR(64) NOT NULL DEFAULT '',
  failed_reason VARCHAR(1024) NOT NULL DEFAULT '',
  created_by INT NOT NULL DEFAULT 0,
  sync_status INT NOT NULL DEFAULT 1,
  created_on DATETIME NOT NULL,
  remark VARCHAR(255) NOT NULL DEFAULT '',
  down_complete_run INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS auto_upgrade_bill_log (
  log_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  upgrade_bill_id INT NOT NULL,
  content VARCHAR(2048) NOT NULL DEFAULT '',
  created_on DATETIME NOT NULL,
  is_uploaded INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8;
