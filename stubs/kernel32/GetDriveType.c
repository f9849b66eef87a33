/*
 * Stand-in for kernel32.dll's GetDriveType, which IDEOpticalDevice calls through DllImport.
 * Under Mono, kernel32.dll maps onto Mono itself, which has no GetDriveType; SPMDrv.dll.config
 * maps the call to this library instead. It gives the Windows drive type of a root path from
 * this machine's mount table.
 */
#include <mntent.h>
#include <stdio.h>
#include <string.h>

#define DRIVE_UNKNOWN     0
#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_FIXED       3
#define DRIVE_REMOTE      4
#define DRIVE_CDROM       5
#define DRIVE_RAMDISK     6

static int is_one_of(const char *type, const char *const *types)
{
    for (; *types != NULL; types++) {
        if (strcmp(type, *types) == 0) {
            return 1;
        }
    }
    return 0;
}

unsigned int GetDriveType(const char *root)
{
    static const char *const optical[] = { "iso9660", "udf", NULL };
    static const char *const remote[] = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "9p", "fuse.sshfs", NULL };
    static const char *const ram[] = { "tmpfs", "ramfs", NULL };
    char path[4096];
    char type[256] = "";
    size_t length;
    FILE *mounts;
    struct mntent *entry;

    if (root == NULL || strlen(root) >= sizeof(path)) {
        return DRIVE_UNKNOWN;
    }
    /* A root path may end in a separator; the mount table's don't, but for "/". */
    strcpy(path, root);
    length = strlen(path);
    while (length > 1 && (path[length - 1] == '/' || path[length - 1] == '\\')) {
        path[--length] = '\0';
    }

    mounts = setmntent("/proc/self/mounts", "r");
    if (mounts == NULL) {
        return DRIVE_UNKNOWN;
    }
    /* The last mount on a path hides the earlier ones. */
    while ((entry = getmntent(mounts)) != NULL) {
        if (strcmp(entry->mnt_dir, path) == 0) {
            strncpy(type, entry->mnt_type, sizeof(type) - 1);
        }
    }
    endmntent(mounts);

    if (type[0] == '\0') {
        return DRIVE_NO_ROOT_DIR;
    }
    if (is_one_of(type, optical)) {
        return DRIVE_CDROM;
    }
    if (is_one_of(type, remote)) {
        return DRIVE_REMOTE;
    }
    if (is_one_of(type, ram)) {
        return DRIVE_RAMDISK;
    }
    return DRIVE_FIXED;
}
