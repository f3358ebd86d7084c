/// <summary>The car wash dialog: pay or watch an ad for a wash, the same dialog as the help's.</summary>
public class CarwashUI : HelpUI
{
}
