#!/usr/bin/env bash
# 构建全部并在 Mono + Xvfb 下运行全部测试；最后一行为 “P passed, F failed”
cd "$(dirname "$0")/.." || exit 1
dotnet build Dalvedex.sln -v:q -nologo || { echo "0 passed, 1 failed"; exit 1; }
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
# -verbose 逐个列出开始和结束的测试（挂住时看得出是哪一个）；结果取自汇总行：测试留下的后台请求偶尔让 Mono 退出时挂住，超时结束它
(cd out && MONO_IOMAP=all MONO_MANAGED_WATCHER=1 xvfb-run -a -s "-screen 0 1280x1024x24" timeout -k 10 900 mono "$runner" Dalvedex.Tests.dll -noshadow -noappdomain -verbose) 2>&1 | tee "$log"
summary=$(grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -1)
rm -f "$log"
read -r total errors failed skipped <<< "$(echo "$summary" | grep -oE "[0-9]+" | tr '\n' ' ')"
if [ -z "$total" ]; then echo "0 passed, 1 failed"; exit 1; fi
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
