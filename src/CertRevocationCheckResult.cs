using LTDClient.Core.Subclasses;

namespace LTDClient.Core
{
    /// <summary>
    /// Класс, инкапсулирующий результат проверки отзыва сертификата.
    /// </summary>
    public class CertRevocationCheckResult
    {
        public CertRevocationCheckResult(bool revoked, bool crlCheckError, bool ocspCheckError)
        {
            Revoked = revoked;
            CRLError = crlCheckError;
            OCSPError = ocspCheckError;

            // проверка неуспешна всегда, когда обе из проверок провалены
            CheckSuccessful = !(crlCheckError && ocspCheckError);

            Logger.Log($"CertRevocationCheckResult: checkSuccessful = {CheckSuccessful}, CRLError = {CRLError}, " +
                $"OCSPError = {OCSPError}, revocked = {Revoked}");
        }

        public CertRevocationCheckResult(SBBCertificateValidatorEx validator)
        {
            // A null validator leaves every flag false, so the result reads as not revoked and not
            // successful.
            if (validator == null)
                return;

            Revoked = validator.Revoked;
            // Errors from a method that was not used are cleared, so they neither show up nor fail
            // the check.
            CRLError = validator.CRLUsed ? validator.CRLError : false;
            OCSPError = validator.OCSPUsed ? validator.OCSPError : false;

            // проверка неуспешна, когда хотя бы одна из использованных проверок провалена
            CheckSuccessful = !((validator.CRLUsed && validator.CRLError) || (validator.OCSPUsed && validator.OCSPError));

            Logger.Log($"CertRevocationCheckResult: checkSuccessful = {CheckSuccessful}, CRLUsed: {validator.CRLUsed}, CRLError = {CRLError}, " +
                $"OCSPUsed: {validator.OCSPUsed}, OCSPError = {OCSPError}, revocked = {Revoked}");
        }

        // отозван ли сертификат
        public bool Revoked { get; private set; }

        // успешна ли проверка
        public bool CheckSuccessful { get; private set; }

        // ошибка в ходе проверки CRL
        public bool CRLError { get; private set; }
        
        // ошибка в ходе проверки OCSP
        public bool OCSPError { get; private set; }
    }
}
