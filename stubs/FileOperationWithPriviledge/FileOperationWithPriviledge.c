/* Stand-in for FileOperationWithPriviledge.dll, the native Windows helper that FileOperation.cs
 * calls: the same seven functions, done with POSIX calls as the running user, since there is no
 * privilege to take here. A '\' in a path is read as a separator, as Windows does. Each call gives
 * nonzero (or true) for success. */
#define _XOPEN_SOURCE 700
#include <fcntl.h>
#include <ftw.h>
#include <limits.h>
#include <regex.h>
#include <stdio.h>
#include <sys/stat.h>
#include <unistd.h>

static regex_t pattern;
static char *found;

static char *unix_path(char *out, const char *path)
{
    size_t i;
    for (i = 0; path[i] && i < PATH_MAX - 1; i++)
        out[i] = path[i] == '\\' ? '/' : path[i];
    out[i] = '\0';
    return out;
}

/* The copy takes the source's permissions, as a Windows copy takes its attributes. */
static int copy_file(const char *srcPath, const char *dstPath)
{
    char src[PATH_MAX], dst[PATH_MAX], buf[65536];
    int in = open(unix_path(src, srcPath), O_RDONLY), out = -1, ok = 0;
    struct stat st;
    ssize_t n;
    if (in >= 0 && fstat(in, &st) == 0
        && (out = open(unix_path(dst, dstPath), O_WRONLY | O_CREAT | O_TRUNC, st.st_mode & 0777)) >= 0)
    {
        while ((n = read(in, buf, sizeof buf)) > 0 && write(out, buf, n) == n)
            ;
        ok = n == 0;
    }
    if (in >= 0)
        close(in);
    if (out >= 0 && close(out) != 0)
        ok = 0;
    return ok;
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    return remove(path);
}

static int match_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (type != FTW_F || regexec(&pattern, path + ftw->base, 0, NULL, 0) != 0)
        return 0;
    snprintf(found, 255, "%s", path);
    return 1;
}

int DeleteFileWithPrivilege(const char *filename)
{
    char path[PATH_MAX];
    return unlink(unix_path(path, filename)) == 0;
}

int CopyFileWithPrivilege(const char *srcPath, const char *dstPath, const char *fileName)
{
    char src[PATH_MAX], dst[PATH_MAX];
    snprintf(src, sizeof src, "%s/%s", srcPath, fileName);
    snprintf(dst, sizeof dst, "%s/%s", dstPath, fileName);
    return copy_file(src, dst);
}

int DeleteDirectoryWithPrivilege(const char *directory)
{
    char path[PATH_MAX];
    return nftw(unix_path(path, directory), remove_entry, 16, FTW_DEPTH | FTW_PHYS) == 0;
}

/* Writes into buf the path of the first file below directory whose name matches regexp. */
int FindSpecifiedFileUnderDirectory(const char *directory, const char *regexp, char *buf)
{
    char path[PATH_MAX];
    int ret;
    buf[0] = '\0';
    if (regcomp(&pattern, regexp, REG_EXTENDED | REG_NOSUB) != 0)
        return 0;
    found = buf;
    ret = nftw(unix_path(path, directory), match_entry, 16, FTW_PHYS) == 1;
    regfree(&pattern);
    return ret;
}

int TakeFileOwnership(const char *dstPath)
{
    char path[PATH_MAX];
    return chown(unix_path(path, dstPath), getuid(), getgid()) == 0;
}

int CopyFileWithoutPrivilege(const char *srcPath, const char *dstPath)
{
    return copy_file(srcPath, dstPath);
}

int ChengeNameCopyFilePrivilege(const char *srcPath, const char *dstPath)
{
    return copy_file(srcPath, dstPath);
}
