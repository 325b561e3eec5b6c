#!/bin/sh
# Stand-in for a web browser, for xdg-open through BROWSER: it opens nothing, it appends the URL
# it is given to $BROWSER_LOG (default /tmp/browser.log).
# Usage: BROWSER=stubs/browser.sh BROWSER_LOG=/tmp/urls.txt <program that opens a URL>
echo "$1" >> "${BROWSER_LOG:-/tmp/browser.log}"
