#!/usr/bin/env bash
# Makes the NTFS test disk and its three VMDK forms, gzip'd beside this script.
# Needs Debian's fdisk (sfdisk), ntfs-3g (mkntfs and a FUSE mount, so root), qemu-utils and perl.
# Disk: 8 MiB, MBR, one partition of type 0x07 from sector 2048, NTFS (mkntfs, 4 KiB clusters),
# written through an ntfs-3g mount:
#   /README.TXT                             small file, resident in its MFT record
#   /A long file name for the NTFS test.txt long name
#   /BIG.BIN                                300000 bytes, byte i = (i*7+3) % 251, non-resident,
#                                           in two runs: its halves are written around SPLIT.TXT
#   /SPLIT.TXT                              5000 bytes of 'm'
#   /Docs/NOTE.TXT                          modified 2019-01-02 08:00:00
#   /Docs/Sub/DEEP.TXT                      two levels of folders
#   /GONE.TXT                               3000 bytes of 'g', deleted
# Every other file's modification time is 2020-05-17 10:20:30.
# Outputs: ntfs-sparse.vmdk (monolithicSparse), ntfs-flat.vmdk + ntfs-flat-flat.vmdk
# (monolithicFlat), ntfs-2gb.vmdk + ntfs-2gb-f001.vmdk (twoGbMaxExtentFlat). Unpack each kind
# into its own folder: with several .vmdk in one folder the reader takes the smallest as descriptor.
# A second disk, ntfs-slot2.vmdk (monolithicSparse): 4 MiB, the MBR's first slot empty and the
# partition (type 0x07, from sector 2048) in its second, NTFS holding
#   /NOTE.TXT                               small file
#   /ZERO.BIN                               262144 zero bytes: qemu-img leaves their grains unallocated
set -euo pipefail
export TZ=UTC
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
mnt="$work/mnt"
trap 'mountpoint -q "$mnt" && umount "$mnt"; rm -rf "$work"' EXIT
cd "$work"

truncate -s 8M disk.img
printf 'label: dos\nstart=2048, type=7\n' | sfdisk -q disk.img
truncate -s $(( (16384 - 2048) * 512 )) part.img
mkntfs -Q -F -q -p 2048 -H 255 -S 63 -L TESTNTFS part.img 2> /dev/null

mkdir "$mnt"
ntfs-3g part.img "$mnt"
printf 'Hello from the NTFS test disk.\n' > "$mnt/README.TXT"
printf 'A file with a long name.\n' > "$mnt/A long file name for the NTFS test.txt"
perl -e 'print chr(($_*7+3)%251) for 0..299999' > big.bin
head -c 150000 big.bin > "$mnt/BIG.BIN"
head -c 5000 /dev/zero | tr '\0' 'm' > "$mnt/SPLIT.TXT"
tail -c +150001 big.bin >> "$mnt/BIG.BIN"
mkdir -p "$mnt/Docs/Sub"
printf 'Note in Docs.\n' > "$mnt/Docs/NOTE.TXT"
printf 'Deep in Docs/Sub.\n' > "$mnt/Docs/Sub/DEEP.TXT"
head -c 3000 /dev/zero | tr '\0' 'g' > "$mnt/GONE.TXT"
touch -d '2020-05-17 10:20:30' "$mnt/README.TXT" "$mnt/A long file name for the NTFS test.txt" \
  "$mnt/BIG.BIN" "$mnt/SPLIT.TXT" "$mnt/Docs/Sub/DEEP.TXT" "$mnt/GONE.TXT"
touch -d '2019-01-02 08:00:00' "$mnt/Docs/NOTE.TXT"
rm "$mnt/GONE.TXT"
umount "$mnt"
dd if=part.img of=disk.img bs=512 seek=2048 conv=notrunc status=none

qemu-img convert -f raw -O vmdk -o subformat=monolithicSparse disk.img ntfs-sparse.vmdk
qemu-img convert -f raw -O vmdk -o subformat=monolithicFlat disk.img ntfs-flat.vmdk
qemu-img convert -f raw -O vmdk -o subformat=twoGbMaxExtentFlat disk.img ntfs-2gb.vmdk

truncate -s 4M slot2.img
printf 'label: dos\nslot2.img2 : start=2048, type=7\n' | sfdisk -q slot2.img
truncate -s $(( (8192 - 2048) * 512 )) slot2-part.img
mkntfs -Q -F -q -p 2048 -H 255 -S 63 -L SLOT2 slot2-part.img 2> /dev/null
ntfs-3g slot2-part.img "$mnt"
printf 'In the second slot.\n' > "$mnt/NOTE.TXT"
head -c 262144 /dev/zero > "$mnt/ZERO.BIN"
umount "$mnt"
dd if=slot2-part.img of=slot2.img bs=512 seek=2048 conv=notrunc status=none
qemu-img convert -f raw -O vmdk -o subformat=monolithicSparse slot2.img ntfs-slot2.vmdk
for f in ntfs-sparse.vmdk ntfs-flat.vmdk ntfs-flat-flat.vmdk ntfs-2gb.vmdk ntfs-2gb-f001.vmdk ntfs-slot2.vmdk; do
  gzip -9n < "$f" > "$here/$f.gz"
done
