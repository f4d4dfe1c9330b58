#!/usr/bin/env bash
# Makes the FAT32 test disks and the first one's VHD and VMDK forms, gzip'd beside this script.
# Needs Debian's fdisk (sfdisk), dosfstools, mtools, qemu-utils and perl.
# Disk: 40 MiB (FAT32 needs 65525 clusters), MBR, one partition of type 0x0B from sector 2048, FAT32 with 512-byte clusters:
#   /README.TXT                       small file
#   /A long file name for the test.txt long name
#   /BIG.BIN                          1.5 MB, byte i = (i*7+3) % 251, in two runs: the freed GAP.TXT cluster, then the rest
#   /MAIL.PST                         for the scan filter
#   /DOCS/NOTE.TXT, /DOCS/SUB/DEEP.TXT  two levels of folders
#   /GONE.TXT                         deleted (mdel), its entry left marked
# fat32-slot2-sparse.vmdk holds the same disk with the partition in the MBR's second slot.
# Every file's modification time is 2020-05-17 10:20:30.
# High disk (dynamic VHD only): 4 GiB + 70 MiB, one partition of type 0x0B from sector 8388671 (past 4 GiB, 63
# sectors into its 2 MiB block), FAT32 with 1 KiB clusters, so a cluster of BIG.BIN straddles a block's end:
#   /README.TXT, /BIG.BIN                as above
# Second disk, fat32-1k.img: a bare FAT32 volume (no partition table), 1024-byte sectors, one per cluster:
#   /README.TXT                        as above; its chain ends in 0x0FFFFFF8 (the end mark mkfs.fat gives the root)
#   /Root file with a long name 1..8   long names without extension: the root runs into a second cluster
#   /MANY/Many long named file 01..24.txt  a folder four clusters long
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
cd "$work"

stamp() { touch -d '2020-05-17 10:20:30' "$@"; }
printf 'Hello from the FAT32 test disk.\n' > README.TXT
printf 'A file with a long name.\n' > long.txt
perl -e 'print chr(($_*7+3)%251) for 0..1499999' > BIG.BIN
printf '!BDN fake pst\n' > MAIL.PST
printf 'Note in DOCS.\n' > NOTE.TXT
printf 'Deep in DOCS/SUB.\n' > DEEP.TXT
head -c 3000 /dev/zero | tr '\0' 'g' > GONE.TXT
printf 'gap filler\n' > GAP.TXT
stamp README.TXT long.txt BIG.BIN MAIL.PST NOTE.TXT DEEP.TXT GONE.TXT GAP.TXT

truncate -s 40M disk.img
printf 'label: dos\nstart=2048, type=b\n' | sfdisk -q disk.img
truncate -s $(( (81920 - 2048) * 512 )) part.img
mkfs.vfat -F 32 -s 1 -S 512 -n TESTFAT32 part.img > /dev/null 2>&1
export MTOOLS_SKIP_CHECK=1
mcopy -m -i part.img README.TXT ::/README.TXT
mcopy -m -i part.img GAP.TXT ::/GAP.TXT
mcopy -m -i part.img GONE.TXT ::/GONE.TXT
mmd -i part.img ::/DOCS ::/DOCS/SUB
mcopy -m -i part.img NOTE.TXT ::/DOCS/NOTE.TXT
mcopy -m -i part.img DEEP.TXT ::/DOCS/SUB/DEEP.TXT
mdel -i part.img ::/GAP.TXT
# Clear FSInfo's next-free hint so mtools fills the freed GAP.TXT cluster first: BIG.BIN in two runs.
printf '\xff\xff\xff\xff' | dd of=part.img bs=1 seek=$((512+492)) conv=notrunc status=none
mcopy -m -i part.img BIG.BIN ::/BIG.BIN
mcopy -m -i part.img long.txt "::/A long file name for the test.txt"
mcopy -m -i part.img MAIL.PST ::/MAIL.PST
mdel -i part.img ::/GONE.TXT
dd if=part.img of=disk.img bs=512 seek=2048 conv=notrunc status=none

truncate -s $(( (8388671 + 143360) * 512 )) high.img
printf 'label: dos\nstart=8388671, type=b\n' | sfdisk -q high.img
truncate -s $(( 143360 * 512 )) high-part.img
mkfs.vfat -F 32 -s 2 -S 512 -n TESTHIGH high-part.img > /dev/null 2>&1
mcopy -m -i high-part.img README.TXT ::/README.TXT
mcopy -m -i high-part.img BIG.BIN ::/BIG.BIN
dd if=high-part.img of=high.img bs=512 seek=8388671 conv=notrunc,sparse status=none

qemu-img convert -f raw -O vpc -o subformat=fixed disk.img fat32-fixed.vhd
qemu-img convert -f raw -O vpc -o subformat=dynamic disk.img fat32-dynamic.vhd
qemu-img convert -f raw -O vpc -o subformat=dynamic high.img fat32-high.vhd
qemu-img convert -f raw -O vmdk -o subformat=monolithicSparse disk.img fat32-sparse.vmdk
qemu-img convert -f raw -O vmdk -o subformat=monolithicFlat disk.img fat32-flat.vmdk
truncate -s 66M fat32-1k.img
mkfs.vfat -F 32 -s 1 -S 1024 -n TEST1K fat32-1k.img > /dev/null 2>&1
mcopy -m -i fat32-1k.img README.TXT ::/README.TXT
mmd -i fat32-1k.img ::/MANY
for i in 1 2 3 4 5 6 7 8; do mcopy -m -i fat32-1k.img NOTE.TXT "::/Root file with a long name $i"; done
for i in $(seq -w 1 24); do mcopy -m -i fat32-1k.img NOTE.TXT "::/MANY/Many long named file $i.txt"; done
# README.TXT lies in cluster 3: its entry in both FATs becomes 0x0FFFFFF8.
res=$(od -An -tu2 -j14 -N2 fat32-1k.img); spf=$(od -An -tu4 -j36 -N4 fat32-1k.img)
for n in 0 1; do
  printf '\xf8\xff\xff\x0f' | dd of=fat32-1k.img bs=1 seek=$(( (res + n * spf) * 1024 + 3 * 4 )) conv=notrunc status=none
done

cp disk.img fat32.img
# The same disk with its partition in the MBR's second slot, the first slot left empty.
cp disk.img slot2.img
dd if=disk.img of=slot2.img bs=1 skip=446 seek=462 count=16 conv=notrunc status=none
dd if=/dev/zero of=slot2.img bs=1 seek=446 count=16 conv=notrunc status=none
qemu-img convert -f raw -O vmdk -o subformat=monolithicSparse slot2.img fat32-slot2-sparse.vmdk
for f in fat32-1k.img fat32.img fat32-fixed.vhd fat32-dynamic.vhd fat32-high.vhd fat32-sparse.vmdk fat32-flat.vmdk fat32-flat-flat.vmdk fat32-slot2-sparse.vmdk; do
  gzip -9n < "$f" > "$here/$f.gz"
done
