/*
 * Pages through help text stored in the string table under the topic label's id plus ".Page0",
 * ".Page1" and so on. The first activation counts the pages by probing keys until one translates
 * to empty. Every activation then opens page 0, and the two buttons move within range.
 */
using UnityEngine;
using App.Gameplay;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

namespace App.FriendDuels
{
    public class HelpPagerMenu : HelpMenu
    {
        public Button ButtonNextPage;
        public Button ButtonPrevPage;
        public Label LabelTopic;
        public Text TextHelp;

        private int currentPage;
        private int pageCount;

        public HelpPagerMenu()
        {
        }

        public override void OnActivate()
        {
            base.OnActivate();

			ButtonNextPage.aQm = OnPageButtonClicked;
			ButtonPrevPage.aQm = OnPageButtonClicked;

            // The count is kept in the field, so probing happens only on the first activation that
            // finds any pages.
            if (pageCount == 0)
            {
                bool end = false;
                int page = 0;

                while (!end)
                {
                    string pageid = ".Page" + page++;
                    // Only the topic label's key decides the count, so a page needs a topic entry
                    // to be counted.
                    string text = App2.StringTable.TranslateOrDefault(LabelTopic.GetFullId() + pageid, string.Empty);

                    if (string.IsNullOrEmpty(text))
                    {
                        break;
                    }

                    pageCount++;
                }
            }

            if (pageCount > 0)
            {
                currentPage = 0;
                ShowPage();
            }
        }

        private void OnPageButtonClicked(Button item)
        {
            currentPage += item == ButtonNextPage ? 1 : -1;
            // Clamps to the ends. With 3 pages on page 2, Next gives 3 and is clamped back to 2,
            // and Prev on page 0 gives -1, which becomes 0.
            currentPage = currentPage >= pageCount ? pageCount - 1 : currentPage;
            currentPage = currentPage < 0 ? 0 : currentPage;

            ShowPage();
        }

        private void ShowPage()
        {
            LabelTopic.A(App2.StringTable.Translate(LabelTopic.GetFullId() + ".Page" + currentPage));
            TextHelp.A(App2.StringTable.Translate(TextHelp.GetFullId() + ".Page" + currentPage));

            // Prev is enabled from page 1 on, and Next only below the last page (pageCount - 1).
            ButtonPrevPage.SetEnabledSelf(currentPage - 1 >= 0);
            ButtonNextPage.SetEnabledSelf(currentPage + 1 < pageCount);
        }
    }
}
