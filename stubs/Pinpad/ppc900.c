/*
 * Stand-in for the pinpad's native library (c:\alpha\dlls\ppc900.dll), built by the set-up with
 *   gcc -shared -fPIC -o stubs/Pinpad/libppc900.so stubs/Pinpad/ppc900.c
 * and reached through the Mono dllmap in DraveMex.dll.config. It is NOT the device's library and drives
 * no device. Its settings are environment variables:
 *   PINPAD_PORTA    the serial port number where the "device" answers; any other port fails as absent
 *   PINPAD_DISPLAY  file that holds the display's four lines (rewritten on every change)
 *   PINPAD_CARTAO   card file read by GetEMVCard, lines key=value: trilha1, trilha2, trilha3, pan,
 *                   portador, rotulo, validade; without it no card is inserted (timeout)
 *   PINPAD_SENHA    the PIN the customer types; without it nobody types (timeout)
 * The PIN block is the clear ISO 9564 format 0 block (PIN field XOR PAN field, hex): the stand-in holds
 * no keys, so nothing is encrypted and no KSN is given. Only the functions DraveMex.Pinpad calls are here.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { PPC_OK = 0, PPC_SEM_DISPOSITIVO = 11, PPC_PORTA_FECHADA = 12, PPC_PARAMETRO = 13, PPC_TEMPO_ESGOTADO = 14, PPC_SENHA_INVALIDA = 15 };

static int aberta = 0;
static char linhas[4][17];

static const char *config(const char *nome)
{
    const char *v = getenv(nome);
    return v ? v : "";
}

static void gravar_display(void)
{
    FILE *f = fopen(config("PINPAD_DISPLAY"), "w");
    if (!f) return;
    for (int i = 0; i < 4; i++) fprintf(f, "%s\n", linhas[i]);
    fclose(f);
}

/* o visor tem 16 colunas: o texto vai até o NUL ou até a 16ª */
static void mostrar(uint8_t linha, const char *texto)
{
    if (linha < 1 || linha > 4) return;
    strncpy(linhas[linha - 1], texto ? texto : "", 16);
    linhas[linha - 1][16] = 0;
}

void PPC_OpenSerial(const uint8_t *bPort, uint32_t *dwResult)
{
    aberta = *config("PINPAD_PORTA") && bPort[0] == atoi(config("PINPAD_PORTA"));
    *dwResult = aberta ? PPC_OK : PPC_SEM_DISPOSITIVO;
}

void PPC_CloseSerial(uint32_t *dwResult)
{
    *dwResult = aberta ? PPC_OK : PPC_PORTA_FECHADA;
    aberta = 0;
}

void PPC_ClearDisplay(uint32_t *dwResult)
{
    if (!aberta) { *dwResult = PPC_PORTA_FECHADA; return; }
    memset(linhas, 0, sizeof linhas);
    gravar_display();
    *dwResult = PPC_OK;
}

void PPC_DisplayString(uint8_t bLine, const char *sString, uint32_t *dwResult)
{
    if (!aberta) { *dwResult = PPC_PORTA_FECHADA; return; }
    if (bLine < 1 || bLine > 4) { *dwResult = PPC_PARAMETRO; return; }
    mostrar(bLine, sString);
    gravar_display();
    *dwResult = PPC_OK;
}

static int hex(char c) { return isdigit((unsigned char)c) ? c - '0' : toupper((unsigned char)c) - 'A' + 10; }

void PPC_CapturePINBlock(uint8_t bPINMin, uint8_t bPINMax, uint8_t bClear, uint8_t bAutoEnd, uint16_t usTimeout, uint8_t bScreenStyle,
    uint8_t bPwdLine, uint8_t bLine1, const char *sMsgLine1, uint8_t bLine2, const char *sMsgLine2, uint8_t bLine3, const char *sMsgLine3,
    uint8_t bLine4, const char *sMsgLine4, uint8_t bMode, uint8_t bIndex, uint8_t bKeyOpt, const char *sEncWKey, uint8_t bFormat,
    uint8_t bPAD, uint8_t bCN, const char *sPAN, uint8_t bTimeMsg, uint8_t bScreenStyleA, uint8_t bLine1A, char *sMsgLine1A,
    uint8_t bLine2A, char *sMsgLine2A, char *bPINStatus, char *bPINLen, char *sEncDataBlk, char *sKeyKSN, uint32_t *dwResult)
{
    if (!aberta) { *dwResult = PPC_PORTA_FECHADA; return; }
    memset(linhas, 0, sizeof linhas);
    mostrar(bLine1, sMsgLine1); mostrar(bLine2, sMsgLine2); mostrar(bLine3, sMsgLine3); mostrar(bLine4, sMsgLine4);
    gravar_display();

    const char *senha = config("PINPAD_SENHA");
    size_t n = strlen(senha);
    if (n == 0) { *dwResult = PPC_TEMPO_ESGOTADO; return; }
    if (n < bPINMin || n > bPINMax || n > 12 || strspn(senha, "0123456789") != n) { *dwResult = PPC_SENHA_INVALIDA; return; }

    /* campo da senha: 0, tamanho, dígitos, completado com o caractere bPAD; campo do PAN: 0000 e os 12
       dígitos à direita do PAN sem o dígito verificador */
    char campoSenha[17], campoPan[17] = "0000000000000000";
    snprintf(campoSenha, sizeof campoSenha, "0%X%s", (unsigned)n, senha);
    memset(campoSenha + n + 2, isxdigit(bPAD) ? bPAD : 'F', 14 - n);
    campoSenha[16] = 0;
    size_t p = strlen(sPAN) > 0 ? strlen(sPAN) - 1 : 0;
    for (size_t i = 0; i < 12 && i < p; i++) campoPan[15 - i] = sPAN[p - 1 - i];
    for (int i = 0; i < 16; i++) sprintf(sEncDataBlk + i, "%X", hex(campoSenha[i]) ^ hex(campoPan[i]));
    strcpy(bPINStatus, "0");
    sprintf(bPINLen, "%u", (unsigned)n);
    sKeyKSN[0] = 0;
    *dwResult = PPC_OK;
}

static void ler_campo(const char *arquivo, const char *chave, uint8_t *destino)
{
    char l[256];
    size_t n = strlen(chave);
    FILE *f = fopen(arquivo, "r");
    if (!f) return;
    while (fgets(l, sizeof l, f))
        if (strncmp(l, chave, n) == 0 && l[n] == '=')
        {
            l[strcspn(l, "\r\n")] = 0;
            strncpy((char *)destino, l + n + 1, 127);
            break;
        }
    fclose(f);
}

void PPC_GetEMVCard(uint8_t bTimeout, uint8_t bNetwork, uint8_t bAppType, const uint8_t *sIniAmount, const uint8_t *sDate,
    const uint8_t *sHour, const uint8_t *sTimeStamp, uint8_t *bCardType, uint8_t *bChipLastStatus, uint8_t *bAppTypeSelected,
    uint8_t *bNetworkSelected, uint8_t *bAIDIdx, uint8_t *sTrk1, uint8_t *sTrk2, uint8_t *sTrk3, uint8_t *sPAN, uint8_t *bPANSeq,
    uint8_t *sAppLabel, uint8_t *bServCode, uint8_t *sCardHolder, uint8_t *sApplExpir, uint8_t *bCardExtNum,
    uint8_t *sBalance, uint32_t *dwIssuerCode, uint8_t *sAcquirerData, uint32_t *dwResult)
{
    if (!aberta) { *dwResult = PPC_PORTA_FECHADA; return; }
    const char *cartao = config("PINPAD_CARTAO");
    FILE *f = fopen(cartao, "r");
    if (!f) { *dwResult = PPC_TEMPO_ESGOTADO; return; }
    fclose(f);
    ler_campo(cartao, "trilha1", sTrk1);
    ler_campo(cartao, "trilha2", sTrk2);
    ler_campo(cartao, "trilha3", sTrk3);
    ler_campo(cartao, "pan", sPAN);
    ler_campo(cartao, "portador", sCardHolder);
    ler_campo(cartao, "rotulo", sAppLabel);
    ler_campo(cartao, "validade", sApplExpir);
    *dwResult = PPC_OK;
}
