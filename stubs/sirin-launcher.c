/*
 * Stand-in for sirin-launcher.dll, the login server's native client library, together with the
 * login server behind it. Neither can be had here. The test project builds this file with gcc into
 * its output folder as sirin-launcher.dll, the name SirinWrapper imports.
 *
 * It opens no connection: accounts are kept in memory, and each request is answered at once
 * through the handler set by Sirin_SetHandler as (0, response id, result code, data), with the
 * ids and codes of src/SirinPackets.cs. A two-factor secret is six digits whose number is the code.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*sirin_handler)(unsigned char type, unsigned char response, unsigned char code, void *data);

enum waiting { WAIT_NONE, WAIT_LOGIN, WAIT_ENABLE, WAIT_RESET };

struct account {
    char login[64];
    char password[64];
    int two_factor;
    unsigned int code;
    struct account *next;
};

static sirin_handler handler;
static struct account *accounts;
static struct account *session;
static struct account *waiting_account;
static enum waiting waiting;
static unsigned int waiting_code;
static char waiting_password[64];
static char secret[16];
static unsigned int seed = 20240611;

static void answer(unsigned char response, unsigned char code, void *data)
{
    if (handler)
        handler(0, response, code, data);
}

static void update(unsigned char param, unsigned int value)
{
    answer(param, 252, &value);
}

static struct account *find(const char *login)
{
    struct account *a;
    for (a = accounts; a; a = a->next)
        if (strcmp(a->login, login) == 0)
            return a;
    return NULL;
}

static void copy(char *to, const char *from)
{
    strncpy(to, from, 63);
    to[63] = 0;
}

void Sirin_SetHandler(sirin_handler h) { handler = h; }
void Sirin_SetLoginAddrA(const char *addr) { (void)addr; }
void Sirin_SetLoginPort(unsigned short port) { (void)port; }
void Sirin_SetZoneAddrA(const char *addr) { (void)addr; }
void Sirin_SetZonePort(unsigned short port) { (void)port; }
void Sirin_SetNation(unsigned char nation) { (void)nation; }

void Sirin_RegisterA(const char *login, const char *password)
{
    struct account *a;
    if (find(login)) {
        answer(1, 1, NULL);
        return;
    }
    a = calloc(1, sizeof *a);
    copy(a->login, login);
    copy(a->password, password);
    a->next = accounts;
    accounts = a;
    answer(1, 0, NULL);
}

void Sirin_LoginA(const char *login, const char *password)
{
    struct account *a = find(login);
    session = NULL;
    if (!a || strcmp(a->password, password) != 0) {
        answer(3, 1, NULL);
        return;
    }
    update(1, 0);
    update(7, a->two_factor);
    update(8, 0);
    if (a->two_factor) {
        waiting = WAIT_LOGIN;
        waiting_account = a;
        answer(3, 53, NULL);
        return;
    }
    session = a;
    answer(3, 0, NULL);
}

void Sirin_Logout(void)
{
    session = NULL;
    waiting = WAIT_NONE;
}

void Sirin_ChangePasswordA(const char *old_password, const char *new_password)
{
    if (!session)
        answer(11, 52, NULL);
    else if (strcmp(session->password, old_password) != 0)
        answer(11, 1, NULL);
    else {
        copy(session->password, new_password);
        answer(11, 0, NULL);
    }
}

void Sirin_SecondFactorManage(int enable)
{
    if (!session) {
        answer(7, 52, NULL);
    } else if (enable && session->two_factor) {
        answer(7, 1, NULL);
    } else if (enable) {
        seed = seed * 1103515245u + 12345u;
        waiting_code = 100000 + (seed >> 8) % 900000;
        snprintf(secret, sizeof secret, "%06u", waiting_code);
        waiting = WAIT_ENABLE;
        waiting_account = session;
        answer(7, 53, secret);
    } else {
        session->two_factor = 0;
        update(7, 0);
        answer(7, 0, NULL);
    }
}

void Sirin_SecondFactorConfirm(unsigned int code, int trust_this_pc, int cancel)
{
    (void)trust_this_pc;
    if (cancel) {
        waiting = WAIT_NONE;
        return;
    }
    if (waiting == WAIT_NONE) {
        answer(5, 57, NULL);
        return;
    }
    if (code != (waiting == WAIT_ENABLE ? waiting_code : waiting_account->code)) {
        answer(5, 54, NULL);
        return;
    }
    switch (waiting) {
    case WAIT_LOGIN:
        session = waiting_account;
        answer(3, 0, NULL);
        break;
    case WAIT_ENABLE:
        waiting_account->two_factor = 1;
        waiting_account->code = waiting_code;
        update(7, 1);
        answer(7, 0, NULL);
        break;
    default:
        copy(waiting_account->password, waiting_password);
        answer(13, 0, NULL);
        break;
    }
    waiting = WAIT_NONE;
}

void Sirin_ResetPasswordA(const char *login, const char *new_password)
{
    struct account *a = find(login);
    if (!a) {
        answer(13, 1, NULL);
    } else if (!a->two_factor) {
        answer(13, 2, NULL);
    } else {
        copy(waiting_password, new_password);
        waiting = WAIT_RESET;
        waiting_account = a;
        answer(13, 53, NULL);
    }
}

void Sirin_UntrustPC(unsigned char type)
{
    (void)type;
    if (!session)
        answer(9, 52, NULL);
    else if (!session->two_factor)
        answer(9, 1, NULL);
    else
        answer(9, 0, NULL);
}

void Sirin_EnterWorld(int push, int with_gm_permissions)
{
    (void)push;
    (void)with_gm_permissions;
    answer(17, session ? 0 : 52, NULL);
}
