/*
 * Picks the card template: a JavaInstallationCard with IsDownloading true gets DownloadTemplate,
 * and every other item, including items of other types, gets InstallationTemplate.
 */
using BrivoTor.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace BrivoTor.Controls
{
    public sealed class JavaInstallationCardTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? DownloadTemplate { get; set; }
        public DataTemplate? InstallationTemplate { get; set; }

        protected override DataTemplate? SelectTemplateCore(object item)
        {
            return item is JavaInstallationCard { IsDownloading: true }
                ? DownloadTemplate
                : InstallationTemplate;
        }
    }
}
