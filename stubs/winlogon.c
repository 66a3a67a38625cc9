/* Stand-in for the Windows logon calls that RoleCpy makes (advapi32: LogonUser, DuplicateToken,
 * RevertToSelf; kernel32: CloseHandle). Windows logon is not on these machines: the "token" is the
 * current user's id, which Mono's WindowsIdentity takes as a user id, and every call succeeds. */
#include <stdint.h>
#include <unistd.h>

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider, intptr_t *token)
{
    *token = (intptr_t)getuid();
    return 1;
}

int DuplicateToken(intptr_t token, int level, intptr_t *newToken)
{
    *newToken = token;
    return 1;
}

int RevertToSelf(void)
{
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}
