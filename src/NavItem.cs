namespace AgoraCenter.ViewModels;

/// <summary>Entrée de la navigation de gauche.</summary>
public sealed class NavItem : ObservableObject
{
    private int _badge;

    public NavItem(Section section, string label, string glyph)
    {
        Section = section;
        Label = label;
        Glyph = glyph;
    }

    public Section Section { get; }
    public string Label { get; }
    public string Glyph { get; }

    public int Badge
    {
        get => _badge;
        set { if (Set(ref _badge, value)) OnPropertyChanged(nameof(HasBadge)); }
    }

    public bool HasBadge => _badge > 0;
}
