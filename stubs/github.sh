#!/usr/bin/env bash
# Stand-in for GitHub, which can't be reached here: packs the sample repository MyProgram-master/
# into archive/master.zip, as GitHub's archive of the master branch, and serves stubs/github/
# (version.txt and the archive) on 127.0.0.1:8000.
set -e
cd "$(dirname "$0")/github"
rm -rf archive && mkdir archive
python3 -m zipfile -c archive/master.zip MyProgram-master
exec python3 -m http.server 8000 --bind 127.0.0.1
