/*
 * Shows bonus app tiles. On activation, each tile's Tag.StringValue is checked with
 * StaticInterop.AppsInstalled; installed apps show a +5% label on a white tile, and the others
 * show a grey tile with an install label.
 */
using UnityEngine;

public class BonusSheet : MenuSheet {
    public WidgetHelper[] Games;

    public override void ActivateSheet() {
        base.ActivateSheet();

        foreach (var game in Games) {
            var tag = game.GetComponent<Tag>();
            // The result is stored back in the Tag, and OnGameSelected opens the store page unless
            // the stored value is 1.
            tag.IntValue = StaticInterop.AppsInstalled(new string[] { tag.StringValue });
            if (tag.IntValue > 0) {
                (game.Widgets[1] as UILabel).text = "+5%";
                (game.Widgets[0] as UISprite).color = Color.white;
            }
            else {
               (game.Widgets[0] as UISprite).color = Color.grey;
               (game.Widgets[1] as UILabel).text = "安装";
            }
        }
    }

    public void OnGameSelected() {
        Tag tag = UIButton.current.GetComponent<Tag>();
        if (tag.IntValue == 1) return;
        StaticInterop.ShowAppStorePage(tag.StringValue, true);
    }
}
