/*
 * Stand-in for SerialInterface.dll, the card terminal's own Windows driver (a device, not rebuilt
 * here). It has the four exports Epay imports and the request and reply layouts Epay marshals.
 * eftPOS_Request checks the request as the driver's return codes in Epay.GetError describe and
 * returns the first code that applies; otherwise it approves the request with a test card.
 * Built as libSerialInterface.so, which Mono loads for [DllImport("SerialInterface.dll")].
 */
#include <stdio.h>
#include <string.h>
#include <time.h>

#define MAXSIZE 256

typedef struct {
    const char *ExternalReferenceNumber, *TransactionType, *OriginalTransactionAmount, *TipAmount,
        *Installments, *ComPort;
    int BaudRate, TimerA, TimerC;
    const char *SchemeType, *PrintReceipt, *AskForCard;
} REQUESTSTRUCTURE;

typedef struct {
    char ExternalReferenceNumber[MAXSIZE], TransactionType[MAXSIZE], ResponseCode[MAXSIZE],
        HostBasedResponseCode[MAXSIZE], BatchNumber[MAXSIZE], TransactionID[MAXSIZE], TimeStamp[MAXSIZE],
        AuthorizationID[MAXSIZE], AcquiringBankID[MAXSIZE], AcquiringBankName[MAXSIZE], PAN[MAXSIZE],
        ExpiryDate[MAXSIZE], CardName[MAXSIZE], AID[MAXSIZE], ISOType[MAXSIZE], CardholderName[MAXSIZE],
        Signature[MAXSIZE], Installments[MAXSIZE], CitibankRedeemRefNum[MAXSIZE],
        CitibankRedeemPoints[MAXSIZE], EFGCurrentTrnPoints[MAXSIZE], EFGBalanceSign[MAXSIZE],
        EFGBalanceAmount[MAXSIZE], EFGResponseDesc[MAXSIZE], EFGDate[MAXSIZE], EFGMerchContAmount[MAXSIZE],
        EFGBankContAmount[MAXSIZE], BonusXlsId[MAXSIZE], BonusModamount[MAXSIZE], BonusRedPoints[MAXSIZE],
        SourceTID[MAXSIZE], SourceMID[MAXSIZE], RRN[MAXSIZE], EMVApplication[MAXSIZE], Contactless[MAXSIZE];
} REPLYSTRUCTURE;

static int cancelled, transactions;

int Active(void) { return 1; }

int GetCancel(void) { return cancelled; }

void SetCancel(void) { cancelled = 1; }

static int digits(const char *text, size_t length)
{
    if (text == NULL || strlen(text) != length) return 0;
    for (size_t i = 0; i < length; i++)
        if (text[i] < '0' || text[i] > '9') return 0;
    return 1;
}

static int one_of(const char *text, const char *allowed)
{
    return text != NULL && strlen(text) == 1 && strchr(allowed, text[0]) != NULL;
}

static unsigned int check(const REQUESTSTRUCTURE *r)
{
    if (r->ExternalReferenceNumber == NULL || strspn(r->ExternalReferenceNumber, " ") == strlen(r->ExternalReferenceNumber)) return 1001;
    if (strlen(r->ExternalReferenceNumber) > 30) return 1000;
    if (r->TransactionType == NULL || strlen(r->TransactionType) != 1) return 1002;
    if (!digits(r->OriginalTransactionAmount, 12)) return 1003;
    if (!digits(r->TipAmount, 12)) return 1004;
    if (!digits(r->Installments, 4)) return 1005;
    if (strcmp(r->OriginalTransactionAmount, "000000000000") == 0) return 1008;
    if (!one_of(r->SchemeType, "012")) return 1013;
    if (!one_of(r->PrintReceipt, "YN")) return 1015;
    if (!one_of(r->AskForCard, "012")) return 1016;
    return 0;
}

unsigned int eftPOS_Request(REQUESTSTRUCTURE *request, REPLYSTRUCTURE *reply)
{
    unsigned int code = check(request);
    if (code == 0 && cancelled) code = 2007;
    cancelled = 0;
    if (code != 0) return code;

    time_t now = time(NULL);
    struct tm *t = localtime(&now);
    transactions++;
    memset(reply, 0, sizeof *reply);
    snprintf(reply->ExternalReferenceNumber, MAXSIZE, "%s", request->ExternalReferenceNumber);
    snprintf(reply->TransactionType, MAXSIZE, "%s", request->TransactionType);
    strcpy(reply->ResponseCode, "00");
    strcpy(reply->BatchNumber, "001");
    snprintf(reply->TransactionID, MAXSIZE, "%06d", transactions);
    strftime(reply->TimeStamp, MAXSIZE, "%Y%m%d%H%M%S", t);
    snprintf(reply->AuthorizationID, MAXSIZE, "%06d", (transactions * 7919) % 1000000);
    strcpy(reply->AcquiringBankID, "014");
    strcpy(reply->PAN, "4111111111111111");
    strcpy(reply->CardName, "VISA");
    strcpy(reply->CardholderName, "TEST CARDHOLDER");
    snprintf(reply->RRN, MAXSIZE, "%02d%02d%02d%06d", t->tm_year % 100, t->tm_mon + 1, t->tm_mday, transactions);
    strcpy(reply->Contactless, "Y");
    return 0;
}
