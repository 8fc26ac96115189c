namespace GalveTec.Contracts.ElementProperties;

/// <summary>How a property row's string value is shown and edited.</summary>
public enum PropertyValueKind
{
    Text,
    YesNo,
}
