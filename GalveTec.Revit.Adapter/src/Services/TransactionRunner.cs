/*
 * Runs a body inside one named Revit transaction. The transaction commits only when the body
 * reports success and rolls back otherwise. An optional failures preprocessor deletes warnings.
 * Exceptions from the body or from a failed commit roll back the transaction if it is still open
 * and are then rethrown.
 */
using System;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;

namespace GalveTec.Revit.Adapter.Services;

public static class TransactionRunner
{
    public static ExecutionResult RunSingle(Document document, string name,
        Func<ExecutionResult> body, bool suppressWarnings = false)
    {
        using var transaction = new Transaction(document, name);

        if (suppressWarnings)
        {
            // Düzenlemenin ürettiği uyarılar işlemi bloke etmesin diye silinir.
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningSwallower());
            transaction.SetFailureHandlingOptions(options);
        }

        transaction.Start();
        try
        {
            var result = body();
            if (result.Success)
            {
                // A commit that does not succeed turns into an exception here. The catch below
                // then rethrows it, so the caller never gets a successful result for unsaved
                // changes.
                if (transaction.Commit() != TransactionStatus.Committed)
                    throw new InvalidOperationException($"Transaction '{name}' did not commit.");
            }
            else
                transaction.RollBack();
            return result;
        }
        catch
        {
            // The transaction may no longer be Started, for example after a failed Commit. Rolling
            // back only when it is Started avoids acting on a transaction that has already ended.
            if (transaction.GetStatus() == TransactionStatus.Started)
                transaction.RollBack();
            throw;
        }
    }

    private sealed class WarningSwallower : IFailuresPreprocessor
    {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor accessor)
        {
            // Only warnings are deleted. Errors stay and go through Revit's normal failure
            // handling.
            foreach (var message in accessor.GetFailureMessages())
                if (message.GetSeverity() == FailureSeverity.Warning)
                    accessor.DeleteWarning(message);
            return FailureProcessingResult.Continue;
        }
    }
}
