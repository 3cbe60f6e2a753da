#!/bin/bash
# Stand-in install of the product, which cannot be had here: lays out in DIR the folders that
# ServiceMonitor and UpgradeClient expect of an installed product, with stand-ins for its
# programs (see README), registers the parts in mono's registry and creates the product
# database in the running MariaDB. Run it as root: bash stubs/rms-install.sh DIR
# Running it again gives the same install.
set -euo pipefail
[ $# -eq 1 ] || { echo "usage: $0 DIR" >&2; exit 2; }
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$stubs")
mkdir -p "$1"
dir=$(cd "$1" && pwd)
db=${RMS_DB:-rms}
dbuser=${RMS_DB_USER:-rms}
dbpwd=${RMS_DB_PASSWORD:-rms_pwd}

# ServiceMonitor, built, with RunMode Exe: Windows services cannot run here.
monitor="$root/001_DALLALINRMSServiceMonitor"
[ -f "$monitor/bin/Debug/net48/ServiceMonitor.exe" ] || dotnet build "$monitor/ServiceMonitor.csproj" -nologo -v q
mkdir -p "$dir/ServiceMonitor"
cp -r "$monitor/bin/Debug/net48/." "$dir/ServiceMonitor/"
rm -rf "$dir/ServiceMonitor/Log" "$dir/ServiceMonitor/ServiceMonitor.dt" "$dir/ServiceMonitor/RunMode.dt"
sed -i 's#<add key="RunMode" value="[^"]*" />#<add key="RunMode" value="Exe" />#' "$dir/ServiceMonitor/ServiceMonitor.exe.config"

# UpgradeClient, built.
client="$root/002_DALLALIN"
[ -f "$client/bin/Debug/net48/UpgradeClient.exe" ] || dotnet build "$client/UpgradeClient.csproj" -nologo -v q
mkdir -p "$dir/UpgradeClient"
cp -r "$client/bin/Debug/net48/." "$dir/UpgradeClient/"
rm -rf "$dir/UpgradeClient/log" "$dir/UpgradeClient/Download"

# The watched programs: one native stand-in copied to each path; libshell32.so beside ServiceMonitor.
mkdir -p "$dir/Service/Data" "$dir/MySql/bin" "$dir/MySql/data" "$dir/Logs/Service" "$dir/Logs/Proxy" \
    "$dir/POS" "$dir/DCB" "$dir/KitPrt" "$dir/ROMPrintService"
gcc -O2 -o "$dir/Service/WebApi.exe" "$stubs/watched.c"
for exe in Service/Proxy.exe MySql/bin/mysqld.exe ROMPrintService/ROMPrintService.exe; do
    cp "$dir/Service/WebApi.exe" "$dir/$exe"
done
gcc -O2 -shared -fPIC -o "$dir/ServiceMonitor/libshell32.so" "$stubs/shell32.c" -lpthread
for part in POS Service ServiceMonitor; do
    echo "$part 6.0.0" > "$dir/$part/version.txt"
done
cp "$stubs/mysqladmin" "$dir/MySql/bin/mysqladmin"
cp "$stubs/mysqladmin" "$dir/MySql/bin/mysqlAdmin"
ln -sf "$(command -v mariadb || command -v mysql)" "$dir/MySql/bin/mysql.exe"
ln -sf "$(command -v mariadb-dump || command -v mysqldump)" "$dir/MySql/bin/mysqldump.exe"
cat > "$dir/MySql/my.ini" <<INI
[mysqld]
port=3306
basedir=$dir/MySql
datadir=$dir/MySql/data
query_cache_size=64M
table_open_cache=2000
thread_cache_size=10
innodb_buffer_pool_size=512M
innodb_log_file_size=48M
max_connections=500
INI
cat > "$dir/Service/Data/Settings.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<Settings>
  <DBConnectionString>server=127.0.0.1;port=3306;database=$db;user id=$dbuser;password=$dbpwd;characterset=utf8;allowzerodatetime=True</DBConnectionString>
</Settings>
XML

# mono's registry: HKLM\Software\Cyterel\<part> with IsInstall = 1 and InstallPath.
for part in RMS_Service:Service ROMPrintService:ROMPrintService POS:POS DCB:DCB KitPrt:KitPrt; do
    key="/etc/mono/registry/LocalMachine/software/cyterel/$(echo "${part%%:*}" | tr 'A-Z' 'a-z')"
    mkdir -p "$key"
    cat > "$key/values.xml" <<XML
<values>
<value name="IsInstall" type="int">1</value>
<value name="InstallPath" type="string">$dir/${part#*:}</value>
</values>
XML
done

# The product database: a registered shop in system_config and the WebApi's run flag.
mysql <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\` DEFAULT CHARACTER SET utf8;
CREATE USER IF NOT EXISTS '$dbuser'@'localhost' IDENTIFIED BY '$dbpwd';
CREATE USER IF NOT EXISTS '$dbuser'@'127.0.0.1' IDENTIFIED BY '$dbpwd';
GRANT ALL PRIVILEGES ON \`$db\`.* TO '$dbuser'@'localhost';
GRANT ALL PRIVILEGES ON \`$db\`.* TO '$dbuser'@'127.0.0.1';
USE \`$db\`;
CREATE TABLE IF NOT EXISTS system_config (
  \`key\` VARCHAR(64) NOT NULL PRIMARY KEY,
  \`value\` VARCHAR(512) NOT NULL DEFAULT '',
  remark VARCHAR(255) NOT NULL DEFAULT ''
) DEFAULT CHARSET=utf8;
CREATE TABLE IF NOT EXISTS dictionary_data (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_type INT NOT NULL DEFAULT 0,
  data_key VARCHAR(64) NOT NULL,
  data_value VARCHAR(512) NOT NULL DEFAULT '',
  status_code INT NOT NULL DEFAULT 1,
  UNIQUE KEY uk_dictionary_data (data_type, data_key)
) DEFAULT CHARSET=utf8;
DELETE FROM system_config;
INSERT INTO system_config(\`key\`, \`value\`, remark) VALUES
  ('shop_name', '示例门店', '门店名称'),
  ('shop_code', '${RMS_SHOP_CODE:-S0001}', '门店编号'),
  ('shop_key', 'key-S0001', '门店密钥'),
  ('is_registered', '1', '是否已注册'),
  ('db_use_version', '6.0.0', '数据库使用版本'),
  ('db_version', '600001', '数据库版本');
REPLACE INTO dictionary_data(data_type, data_key, data_value, status_code) VALUES (0, 'api_run_flag', '1', 1);
SQL
mysql "$db" < "$client/src/DALLALIN/RMS/UpgradeClient/UpgradeBill.sql"
mysql "$db" -e "DELETE FROM auto_upgrade_bill_log; DELETE FROM auto_upgrade_bill; DROP TABLE IF EXISTS upgrade_sample;"
echo "RMS stand-in install laid out in $dir (database $db, user $dbuser)"
