/*
 * Holds one fixed list of 22 DICOM tags: the patient's names, identifiers, birth data, sex, age,
 * size, weight, address, telephone numbers and comments, plus the institution, the referring and
 * performing physicians, the operator and the accession number.
 */
using FellowOakDicom;

namespace privoLio.AIIntegration.Service.Utilities;

/// <summary>
/// The tags that identify a patient, removed from a CBCT dataset before it leaves this machine.
/// </summary>
public static class DicomAnonymizeFields
{
    /// <summary>
    /// Typed as IReadOnlyList, so the list offers no Add or Remove; the patient tags come first,
    /// then the study and institution ones.
    /// </summary>
    public static readonly IReadOnlyList<DicomTag> Tags = new[]
    {
        DicomTag.PatientName,
        DicomTag.PatientID,
        DicomTag.IssuerOfPatientID,
        DicomTag.PatientBirthDate,
        DicomTag.PatientBirthTime,
        DicomTag.PatientSex,
        DicomTag.OtherPatientIDs,
        DicomTag.OtherPatientNames,
        DicomTag.PatientBirthName,
        DicomTag.PatientAge,
        DicomTag.PatientSize,
        DicomTag.PatientWeight,
        DicomTag.PatientAddress,
        DicomTag.PatientMotherBirthName,
        DicomTag.PatientTelephoneNumbers,
        DicomTag.PatientComments,
        DicomTag.InstitutionName,
        DicomTag.InstitutionAddress,
        DicomTag.ReferringPhysicianName,
        DicomTag.PerformingPhysicianName,
        DicomTag.OperatorsName,
        DicomTag.AccessionNumber,
    };
}
