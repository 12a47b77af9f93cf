using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using BrivoTor.Core;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;

namespace BrivoTor.Pages;

public sealed partial class SettingsPage : Page, INotifyPropertyChanged
{
    public AppUpdateViewModel AppUpdate => ServiceLocator.AppUpdateService.ViewModel;

    /// <summary>是否有位置</summary>
    public bool HasLocations => ServiceLocator.LocationManager.LocationGroups.Count > 0;

    /// <summary>位置数量文本</summary>
    public string LocationCountText => $"共 {ServiceLocator.LocationManager.LocationGroups.Count} 个位置";

    /// <summary>
    /// bool 转 Visibility
    /// </summary>
    public static Microsoft.UI.Xaml.Visibility BoolToVisibility(bool value) =>
        value ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

    /// <summary>
    /// 反转 bool 到 Visibility
    /// </summary>
    public static Microsoft.UI.Xaml.Visibility InvertBoolToVisibility(bool value) =>
        value ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;

    private partial class SettingsPage_obj1_Bindings
    {
        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3630836460(int phase)
        {
            if (!TryGet_AppUpdate_ShowProgressBar(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj32, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2665182455(int phase)
        {
            if (!TryGet_AppUpdate_ShowInlineInfo(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj33, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2999437066(int phase)
        {
            if (!TryGet_AppUpdate_ShowActionRow(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj34, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_529958421(int phase)
        {
            if (!TryGet_AppUpdate_ShowStandardPrimaryAction(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj35, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3554913977(int phase)
        {
            if (!TryGet_AppUpdate_ShowRestartAction(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj36, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1018447628(int phase)
        {
            if (!TryGet_AppUpdate_ShowSecondaryAction(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj37, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3884469054(int phase)
        {
            if (!TryGet_AppUpdate_ShowLastCheckedText(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj38, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3147797496(int phase)
        {
            if (!TryGet_AppUpdate_ShowBusyMessage(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj40, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2872619581(int phase)
        {
            if (!TryGet_AppUpdate_ShowPlainMessage(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj41, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1572242465(int phase)
        {
            if (!TryGet_AppUpdate_ShowAccentIcon(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj44, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1491823734(int phase)
        {
            if (!TryGet_AppUpdate_ShowSuccessIcon(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj45, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2009863981(int phase)
        {
            if (!TryGet_AppUpdate_ShowWarningIcon(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj46, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1986111355(int phase)
        {
            if (!TryGet_AppUpdate_ShowFailureIcon(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.BoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj47, visibility);
        }

        private void Invoke_BrivoTor_Pages_SettingsPage_M_InvertBoolToVisibility_288411174(int phase)
        {
            if (!TryGet_HasLocations(out bool value))
                return;
            Microsoft.UI.Xaml.Visibility visibility = SettingsPage.InvertBoolToVisibility(value);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj53, visibility);
        }

        private void CompleteUpdate(int phase)
        {
            Dictionary<string, InvokeFunctionDelegate> pending = PendingFunctionBindings;
            PendingFunctionBindings = new Dictionary<string, InvokeFunctionDelegate>();
            foreach (InvokeFunctionDelegate invoke in pending.Values)
            {
                invoke(phase);
            }
        }

        private void Update_(SettingsPage obj, int phase)
        {
            bindingsTracking.UpdateChildListeners_(obj);
            if (obj != null && (phase & -1073741823) != 0)
            {
                Update_AppUpdate(obj.AppUpdate, phase);
                Update_HasLocations(obj.HasLocations, phase);
                Update_LocationCountText(obj.LocationCountText, phase);
            }
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3630836460(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2665182455(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2999437066(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_529958421(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3554913977(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1018447628(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3884469054(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3147797496(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2872619581(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1572242465(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1491823734(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2009863981(phase);
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1986111355(phase);
            Update_BrivoTor_Pages_SettingsPage_M_InvertBoolToVisibility_288411174(phase);
            CompleteUpdate(phase);
        }

        private void Update_AppUpdate(AppUpdateViewModel obj, int phase)
        {
            bindingsTracking.UpdateChildListeners_AppUpdate(obj);
            if (obj == null || (phase & -1073741823) == 0)
                return;

            Update_AppUpdate_StatusAutomationName(obj.StatusAutomationName, phase);
            Update_AppUpdate_ProgressValue(obj.ProgressValue, phase);
            Update_AppUpdate_ShowProgressBar(obj.ShowProgressBar, phase);
            Update_AppUpdate_ShowInlineInfo(obj.ShowInlineInfo, phase);
            Update_AppUpdate_InlineInfoMessage(obj.InlineInfoMessage, phase);
            Update_AppUpdate_InfoSeverity(obj.InfoSeverity, phase);
            Update_AppUpdate_InlineInfoTitle(obj.InlineInfoTitle, phase);
            Update_AppUpdate_ShowActionRow(obj.ShowActionRow, phase);
            Update_AppUpdate_PrimaryAutomationName(obj.PrimaryAutomationName, phase);
            Update_AppUpdate_PrimaryCommand(obj.PrimaryCommand, phase);
            Update_AppUpdate_PrimaryActionText(obj.PrimaryActionText, phase);
            Update_AppUpdate_ShowStandardPrimaryAction(obj.ShowStandardPrimaryAction, phase);
            Update_AppUpdate_ShowRestartAction(obj.ShowRestartAction, phase);
            Update_AppUpdate_SecondaryAutomationName(obj.SecondaryAutomationName, phase);
            Update_AppUpdate_SecondaryCommand(obj.SecondaryCommand, phase);
            Update_AppUpdate_SecondaryActionText(obj.SecondaryActionText, phase);
            Update_AppUpdate_ShowSecondaryAction(obj.ShowSecondaryAction, phase);
            Update_AppUpdate_LastCheckedText(obj.LastCheckedText, phase);
            Update_AppUpdate_ShowLastCheckedText(obj.ShowLastCheckedText, phase);
            Update_AppUpdate_Title(obj.Title, phase);
            Update_AppUpdate_ShowBusyMessage(obj.ShowBusyMessage, phase);
            Update_AppUpdate_Message(obj.Message, phase);
            Update_AppUpdate_ShowPlainMessage(obj.ShowPlainMessage, phase);
            Update_AppUpdate_ShowProgressRing(obj.ShowProgressRing, phase);
            Update_AppUpdate_IconGlyph(obj.IconGlyph, phase);
            Update_AppUpdate_ShowAccentIcon(obj.ShowAccentIcon, phase);
            Update_AppUpdate_ShowSuccessIcon(obj.ShowSuccessIcon, phase);
            Update_AppUpdate_ShowWarningIcon(obj.ShowWarningIcon, phase);
            Update_AppUpdate_ShowFailureIcon(obj.ShowFailureIcon, phase);
        }

        private void Update_AppUpdate_StatusAutomationName(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj31, obj, null);
        }

        private void Update_AppUpdate_ProgressValue(double obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj32, obj);
        }

        private void Update_AppUpdate_ShowProgressBar(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3630836460(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3630836460(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3630836460)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3630836460;
        }

        private void Update_AppUpdate_ShowInlineInfo(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2665182455(phase);
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj33, obj);
        }

        private void Update_AppUpdate_InlineInfoMessage(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj33, obj, null);
        }

        private void Update_AppUpdate_InfoSeverity(InfoBarSeverity obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Severity(obj33, obj);
        }

        private void Update_AppUpdate_InlineInfoTitle(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Title(obj33, obj, null);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2665182455(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2665182455)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2665182455;
        }

        private void Update_AppUpdate_ShowActionRow(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2999437066(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2999437066(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2999437066)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2999437066;
        }

        private void Update_AppUpdate_PrimaryAutomationName(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
            {
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj35, obj, null);
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj36, obj, null);
            }
        }

        private void Update_AppUpdate_PrimaryCommand(ICommand obj, int phase)
        {
            if ((phase & -1073741823) != 0)
            {
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj35, obj, null);
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj36, obj, null);
            }
        }

        private void Update_AppUpdate_PrimaryActionText(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
            {
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj35, obj, null);
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj36, obj, null);
            }
        }

        private void Update_AppUpdate_ShowStandardPrimaryAction(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_529958421(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_529958421(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_529958421)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_529958421;
        }

        private void Update_AppUpdate_ShowRestartAction(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3554913977(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3554913977(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3554913977)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3554913977;
        }

        private void Update_AppUpdate_SecondaryAutomationName(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj37, obj, null);
        }

        private void Update_AppUpdate_SecondaryCommand(ICommand obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj37, obj, null);
        }

        private void Update_AppUpdate_SecondaryActionText(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj37, obj, null);
        }

        private void Update_AppUpdate_ShowSecondaryAction(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1018447628(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1018447628(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1018447628)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1018447628;
        }

        private void Update_AppUpdate_LastCheckedText(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj38, obj, null);
        }

        private void Update_AppUpdate_ShowLastCheckedText(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3884469054(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3884469054(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3884469054)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3884469054;
        }

        private void Update_AppUpdate_Title(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj39, obj, null);
        }

        private void Update_AppUpdate_ShowBusyMessage(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3147797496(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3147797496(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3147797496)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_3147797496;
        }

        private void Update_AppUpdate_Message(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
            {
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj41, obj, null);
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj43, obj, null);
            }
        }

        private void Update_AppUpdate_ShowPlainMessage(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2872619581(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2872619581(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2872619581)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2872619581;
        }

        private void Update_AppUpdate_ShowProgressRing(bool obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj42, obj);
        }

        private void Update_AppUpdate_IconGlyph(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
            {
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj44, obj, null);
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj45, obj, null);
            }
        }

        private void Update_AppUpdate_ShowAccentIcon(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1572242465(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1572242465(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1572242465)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1572242465;
        }

        private void Update_AppUpdate_ShowSuccessIcon(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1491823734(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1491823734(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1491823734)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1491823734;
        }

        private void Update_AppUpdate_ShowWarningIcon(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2009863981(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2009863981(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2009863981)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_2009863981;
        }

        private void Update_AppUpdate_ShowFailureIcon(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1986111355(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1986111355(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1986111355)] = Invoke_BrivoTor_Pages_SettingsPage_M_BoolToVisibility_1986111355;
        }

        private void Update_HasLocations(bool obj, int phase)
        {
            Update_BrivoTor_Pages_SettingsPage_M_InvertBoolToVisibility_288411174(phase);
        }

        private void Update_BrivoTor_Pages_SettingsPage_M_InvertBoolToVisibility_288411174(int phase)
        {
            if ((phase & -1073741823) != 0)
                PendingFunctionBindings[nameof(Invoke_BrivoTor_Pages_SettingsPage_M_InvertBoolToVisibility_288411174)] = Invoke_BrivoTor_Pages_SettingsPage_M_InvertBoolToVisibility_288411174;
        }

        private void Update_LocationCountText(string obj, int phase)
        {
            if ((phase & -1073741823) != 0)
                SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj67, obj, null);
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        private partial class SettingsPage_obj1_BindingsTracking
        {
            private WeakReference<SettingsPage_obj1_Bindings> weakRefToBindingObj;
            private AppUpdateViewModel cache_AppUpdate;

            public SettingsPage_obj1_BindingsTracking(SettingsPage_obj1_Bindings obj)
            {
                weakRefToBindingObj = new WeakReference<SettingsPage_obj1_Bindings>(obj);
            }

            public SettingsPage_obj1_Bindings TryGetBindingObject()
            {
                SettingsPage_obj1_Bindings bindings = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindings);
                    if (bindings == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindings;
            }

            public void ReleaseAllListeners()
            {
                UpdateChildListeners_(null);
                UpdateChildListeners_AppUpdate(null);
            }

            public void PropertyChanged_(object sender, PropertyChangedEventArgs e)
            {
                SettingsPage_obj1_Bindings bindings = TryGetBindingObject();
                if (bindings == null)
                    return;

                string propertyName = e.PropertyName;
                SettingsPage page = sender as SettingsPage;
                if (string.IsNullOrEmpty(propertyName))
                {
                    if (page != null)
                    {
                        bindings.Update_AppUpdate(page.AppUpdate, DATA_CHANGED);
                        bindings.Update_HasLocations(page.HasLocations, DATA_CHANGED);
                        bindings.Update_LocationCountText(page.LocationCountText, DATA_CHANGED);
                    }
                }
                else if (page != null)
                {
                    switch (propertyName)
                    {
                        case nameof(SettingsPage.AppUpdate):
                            bindings.Update_AppUpdate(page.AppUpdate, DATA_CHANGED);
                            break;
                        case nameof(SettingsPage.HasLocations):
                            bindings.Update_HasLocations(page.HasLocations, DATA_CHANGED);
                            break;
                        case nameof(SettingsPage.LocationCountText):
                            bindings.Update_LocationCountText(page.LocationCountText, DATA_CHANGED);
                            break;
                    }
                }
                bindings.CompleteUpdate(DATA_CHANGED);
            }
        }
    }
}
