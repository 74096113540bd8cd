#!/bin/sh
# Builds everything (the importer, both stand-ins, the tests) and runs the tests under Xvfb.
# The tests start the SQL Server stand-in themselves on a fresh data file.
set -e
cd "$(dirname "$0")/.."
xbuild /nologo /verbosity:quiet ImportData.sln
# Mono's WinForms input-method support crashes when two UI threads (the progress dialog's and
# the form's) handle X events together.
export MONO_WINFORMS_XIM_STYLE=disabled
rc=0
xvfb-run -a nunit-console -nologo -noshadow -labels -result=tests/bin/TestResult.xml tests/bin/Debug/ImportData.Tests.dll "$@" || rc=$?
python3 -c "import sys, xml.etree.ElementTree as E; r = E.parse(sys.argv[1]).getroot(); failed = int(r.get('failures')) + int(r.get('errors')); print('%d passed, %d failed' % (int(r.get('total')) - failed, failed))" tests/bin/TestResult.xml
exit $rc
