/*
 * Models a node in a tree of stages, each with a name, an icon and child nodes, for binding in the
 * UI. Changing Name or IconName also raises notifications for the derived DisplayName and
 * IconPath. Nodes named "Customer Registration" also re-raise DisplayName whenever the static
 * LanguageService reports a language change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels
{
    public partial class StageNode : ObservableObject
    {
        [ObservableProperty]
        private string name;

        [ObservableProperty]
        private string iconName;

        /// <summary>
        /// Nome exibido na UI. "Customer Registration" alterna para "Registro de clientes"
        /// quando o idioma é espanhol; <see cref="Name"/> permanece como chave estável de comparação.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Name == "Customer Registration"
                    ? LanguageService.IsSpanish ? "Registro de clientes" : "Customer Registration"
                    : Name;
            }
        }

        partial void OnNameChanged(string value) => OnPropertyChanged(nameof(DisplayName));

        partial void OnIconNameChanged(string value) => OnPropertyChanged(nameof(IconPath));

        /// <summary>
        /// For example, an IconName of "folder" yields "/Resources/icons/folder.png".
        /// </summary>
        public string IconPath => $"/Resources/icons/{IconName}.png";

        [ObservableProperty]
        private bool isExpanded = true;

        [ObservableProperty]
        private bool isStageHeader;

        public ObservableCollection<StageNode> Children { get; }

        public StageNode(string name, string iconName, bool isFolder = false)
            : this(name, iconName, new List<StageNode>(), isFolder)
        {
        }

        public StageNode(string name, string iconName, IEnumerable<StageNode> children, bool isFolder = false)
        {
            // Fields are set directly, so no change notifications fire during construction.
            this.name = name;

            // The name is checked only here, so a node later renamed to this value does not
            // refresh on language changes.
            if (name == "Customer Registration")
                LanguageService.LanguageChanged += (_, _) => OnPropertyChanged(nameof(DisplayName));

            this.iconName = iconName;
            // The isFolder argument maps onto IsStageHeader.
            this.isStageHeader = isFolder;
            Children = new ObservableCollection<StageNode>(children);
        }
    }
}
