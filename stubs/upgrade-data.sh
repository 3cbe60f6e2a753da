#!/bin/bash
# Sample data for the stand-in upgrade server (stubs/UpgradeServer), which stands in for the RMS
# upgrade server: a bill for the stand-in shop S0001 from 6.0.0 to 6.1.0 and its package, made
# here from plain files. Usage: bash stubs/upgrade-data.sh DIR [CLIENT_VERSION]
# With CLIENT_VERSION, the built UpgradeClient (without its config: the shop keeps its settings)
# is also offered as that newer version.
set -euo pipefail
[ $# -ge 1 ] || { echo "usage: $0 DIR [CLIENT_VERSION]" >&2; exit 2; }
stubs=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1/packages"
dir=$(cd "$1" && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

# Upgrate.xml: two steps, 6.0.0 -> 6.0.5 -> 6.1.0, each with SQL, a batch file and changed files.
cat > "$work/Upgrate.xml" <<XML
<?xml version="1.0" encoding="utf-8"?>
<Upgrates>
  <Upgrate source="6.0.5" destination="6.1.0" package="step2" updateIndex="2" />
  <Upgrate source="6.0.0" destination="6.0.5" package="step1" updateIndex="1" />
</Upgrates>
XML
for step in step1:6.0.5:600500 step2:6.1.0:610001; do
    IFS=: read -r name version sub <<< "$step"
    mkdir -p "$work/$name/POS" "$work/$name/Service" "$work/$name/ServiceMonitor"
    cat > "$work/$name/upgrade.sql" <<SQL
CREATE TABLE IF NOT EXISTS upgrade_sample (version VARCHAR(32) NOT NULL PRIMARY KEY);
INSERT INTO upgrade_sample(version) VALUES ('$version');
UPDATE system_config SET \`value\`='$version' WHERE \`key\`='db_use_version';
UPDATE system_config SET \`value\`='$sub' WHERE \`key\`='db_version';
SQL
    # The step's batch file, written to run here as a shell script; it prints more than a pipe holds.
    cat > "$work/$name/$name.bat" <<BAT
#!/bin/sh
seq 1 20000
echo "$version" > "\$(dirname "\$0")/bat-ran.txt"
BAT
    echo "POS $version" > "$work/$name/POS/version.txt"
    echo "Service $version" > "$work/$name/Service/version.txt"
    echo "ServiceMonitor $version" > "$work/$name/ServiceMonitor/version.txt"
done
rm -f "$dir/packages/upgrade-6.1.0.zip"
(cd "$work" && zip -qr "$dir/packages/upgrade-6.1.0.zip" Upgrate.xml step1 step2)

cat > "$dir/bills.json" <<JSON
[
  { "ShopCode": "S0001", "BillId": 101, "SourceMainVersion": "6.0.0", "MainVersion": "6.1.0", "SubVersion": "610001",
    "BillStatus": 2, "OfflineUpgradeStatus": 1, "ServiceUpdateStatus": 0, "ServiceMsg": "",
    "UpgradeDesc": "示例升级", "Package": "upgrade-6.1.0.zip" }
]
JSON

if [ $# -ge 2 ]; then
    client="$(dirname "$stubs")/002_DALLALIN/bin/Debug/net48"
    [ -f "$client/UpgradeClient.exe" ] || { echo "build UpgradeClient first" >&2; exit 1; }
    rm -f "$dir/packages/UpgradeClient.zip"
    echo "UpgradeClient $2" > "$work/version.txt"
    (cd "$client" && zip -qr "$dir/packages/UpgradeClient.zip" . -x 'log/*' 'Download/*' '*.config')
    (cd "$work" && zip -q "$dir/packages/UpgradeClient.zip" version.txt)
    echo "{ \"Version\": \"$2\", \"Package\": \"UpgradeClient.zip\" }" > "$dir/client.json"
else
    rm -f "$dir/client.json"
fi
echo "upgrade server data laid out in $dir"
