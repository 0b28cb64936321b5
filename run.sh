#!/usr/bin/env bash
# The start: ./run.sh <ProgId> [Property=Value ...] <Method> [argument ...]
# Creates the class as the ERP does through COM, sets the properties, calls the method and prints what it returns.
# It runs in the folder run/ (the working folder where the code's fixed C:\... paths land).
set -euo pipefail
top="$(cd "$(dirname "$0")" && pwd)"
exe="$top/004_MelvaNoModels/src/NorroLix/bin/Debug/net48/NorroLix.exe"
[ -f "$exe" ] || dotnet build "$top/004_MelvaNoModels/src/NorroLix/NorroLix.csproj" -v q -nologo >&2
mkdir -p "$top/run" && cd "$top/run"
# the files the product ships beside its part (SOAP templates, URL tables), under the literal names the code opens
for d in NFe MDFe; do for f in "$top"/003_SafeVeltatecNFeNFCeUtils/$d/*; do cp "$f" "C:\\Alpha\\Dlls\\$d\\${f##*/}"; done; done
# the folder the DANFE PDFs are written to (SafeNF.GetPDF/GetPDFXML: C:\Alpha\NFe\PDF\<key>.pdf)
mkdir -p 'C:\Alpha\NFe\PDF\'
export LANG=pt_BR.UTF-8   # the culture of the ERP's machines
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a mono "$exe" "$@"; fi
exec mono "$exe" "$@"
