#!/bin/sh
# Runs the built program as a user does and checks what it prints.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q >/dev/null || exit 1
passed=0 failed=0
check() {
    if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL $1: got '$2'"; fi
}
check "image text" "$(dotnet run --no-build -- tests/hello.png; echo end)" "$(printf 'Hello from OCRModule\nSecond line 42\nend')"
check "no argument" "$(dotnet run --no-build)" ""
check "missing path" "$(dotnet run --no-build -- tests/missing.png 2>/dev/null | head -n 1)" "Error or Canceled"
check "missing path cause" "$(dotnet run --no-build -- tests/missing.png 2>&1 | grep -o -m 1 'System.IO.FileNotFoundException')" "System.IO.FileNotFoundException"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
