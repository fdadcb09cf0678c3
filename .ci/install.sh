#!/usr/bin/env bash
# Installs what the build, the tests and the game need on Debian (run as root).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y --no-install-recommends libsdl2-2.0-0 libopenal-dev libgl1-mesa-dri xvfb xauth \
	libfreeimage-dev ffmpeg fonts-dejavu-core fontconfig
ln -sf /usr/bin/ffprobe /usr/local/bin/mgcb-ffprobe
ln -sf /usr/bin/ffmpeg /usr/local/bin/mgcb-ffmpeg
