/*
 * Shows a Radzen form for creating or editing a school class and saves the result to the local
 * class store. OnInitializedAsync picks the mode: when the routed Id is non-empty and a stored
 * class matches it, the fields are filled and the labels switch to modify wording; otherwise the
 * form stays in create mode. The inputs write back to private fields through ValueChanged
 * callbacks. The button runs CreateModifyClass, which validates the input, closes the calling
 * modal through the messenger, builds a new or updated record, writes it, starts a background sync
 * and then broadcasts success messages.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using UIApplicationLayer.Models;
using static CommonLibrary.Models.SchoolClassesModel;
using Radzen;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using Radzen.Blazor;
using CommunityToolkit.Mvvm.Messaging;
using AsyncAwaitBestPractices;

namespace Galrotro.UILibrary.Components.Pages.Class;

[Authorize]
[Route("/Dialogs/AddModifyClass/{Id}")]
public class AddModifyClassDialog : ComponentBase
{
	/// <summary>
	/// ClassId.Empty selects create mode, both at initialisation and again when saving.
	/// </summary>
	[Parameter]
	public ClassId Id { get; set; }

    private string _title = string.Empty;
	private string _className = string.Empty;

	private string _buttonText = string.Empty;
	private string _iconText = string.Empty;

	/// <summary>
	/// None is left out of the choices, so it can only mean that nothing is selected yet, and
	/// saving rejects it.
	/// </summary>
	private readonly List<ClassTypeEnum> _ls = Enum.GetValues<ClassTypeEnum>().Where(p => p != ClassTypeEnum.None).ToList();
    
	private bool _isArmSupported;
	private ClassTypeEnum _clsType = ClassTypeEnum.None;
	/// <summary>
	/// Stays false until initialisation ends, so the fieldset is not shown with create labels while
	/// a stored class is still loading.
	/// </summary>
	private bool _isVisible;

	[Inject] 
	UserLocalData SessionVariables { get; set; }
    [Inject] 
	IClientServerSynchronise Sync { get; set; }
    [Inject] 
	ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }

	/// <summary>
	/// The sequence numbers are fixed per source position and are used for render diffing, so each
	/// one must stay unique and constant for its position.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<RadzenFieldset>(0);
		builder.AddComponentParameter(1, "Text", _title);
		builder.AddComponentParameter(2, "Visible", _isVisible);
		builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldset =>
		{
			fieldset.OpenElement(4, "div");
			fieldset.AddAttribute(5, "class", "mt-2");
			fieldset.OpenComponent<RadzenCard>(6);
			fieldset.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
			{
				card.OpenComponent<RadzenText>(8);
				card.AddComponentParameter(9, "TextStyle", TextStyle.Subtitle2);
				card.AddComponentParameter(10, "TagName", TagName.H5);
				card.AddComponentParameter(11, "Text", "Class Name");
				card.CloseComponent();

				card.OpenComponent<RadzenTextBox>(13);
				card.AddComponentParameter(14, "Placeholder", "Enter Class name");
				card.AddComponentParameter(15, "class", "form-control");
				card.AddComponentParameter(16, "aria-label", "Class name");
				card.AddComponentParameter(17, "Value", _className);
				// Created with this as receiver, so the component re-renders after each edit and
				// _className always holds the latest text when the button is clicked.
				card.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _className = value));
				card.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => _className));
				card.CloseComponent();
			}));
			fieldset.CloseComponent();
			fieldset.CloseElement();

			fieldset.OpenElement(21, "div");
			fieldset.AddAttribute(22, "class", "mt-2 mb-3");
			fieldset.OpenComponent<RadzenCard>(23);
			fieldset.AddAttribute(24, "ChildContent", (RenderFragment)(card =>
			{
				card.OpenComponent<RadzenText>(25);
				card.AddComponentParameter(26, "TextStyle", TextStyle.Subtitle2);
				card.AddComponentParameter(27, "TagName", TagName.H5);
				card.AddComponentParameter(28, "Text", "Select Class Type");
				card.CloseComponent();

				card.OpenComponent<RadzenDropDown<ClassTypeEnum>>(30);
				card.AddComponentParameter(31, "Data", _ls);
				card.AddComponentParameter(32, "Name", "SelectClassType");
				card.AddComponentParameter(33, "class", "form-control");
				card.AddComponentParameter(34, "Placeholder", "Select Class Type");
				card.AddComponentParameter(35, "Value", _clsType);
				card.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<ClassTypeEnum>(this, value => _clsType = value));
				card.AddComponentParameter(37, "ValueExpression", (Expression<Func<ClassTypeEnum>>)(() => _clsType));
				// The dynamic item is cast back to ClassTypeEnum so that each option shows the
				// text from DisplayName() rather than the raw enum name.
				card.AddComponentParameter(38, "Template", (RenderFragment<dynamic>)(context => item =>
				{
					item.AddContent(39, ((ClassTypeEnum)context).DisplayName());
				}));
				card.CloseComponent();
			}));
			fieldset.CloseComponent();
			fieldset.CloseElement();

			fieldset.OpenElement(41, "div");
			fieldset.AddAttribute(42, "class", "mt-2 mb-3");
			fieldset.OpenComponent<RadzenCard>(43);
			fieldset.AddAttribute(44, "ChildContent", (RenderFragment)(card =>
			{
				card.OpenComponent<RadzenLabel>(45);
				card.AddComponentParameter(46, "Text", "Does Class has Arms");
				card.CloseComponent();

				card.OpenComponent<RadzenSwitch>(48);
				card.AddComponentParameter(49, "class", "ms-3");
				card.AddComponentParameter(50, "Placeholder", "Does Class Support Arms");
				card.AddComponentParameter(51, "Value", _isArmSupported);
				card.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _isArmSupported = value));
				card.AddComponentParameter(53, "ValueExpression", (Expression<Func<bool>>)(() => _isArmSupported));
				card.CloseComponent();
			}));
			fieldset.CloseComponent();
			fieldset.CloseElement();

			fieldset.OpenElement(55, "div");
			fieldset.AddAttribute(56, "class", "text-alignt: end");
			fieldset.OpenComponent<RadzenCard>(57);
			fieldset.AddAttribute(58, "ChildContent", (RenderFragment)(card =>
			{
				card.OpenComponent<RadzenButton>(59);
				// Wraps CreateModifyClass as an EventCallback on this component, so a re-render
				// follows once the save task completes.
				card.AddComponentParameter(60, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateModifyClass));
				card.AddComponentParameter(61, "Text", _buttonText);
				card.AddComponentParameter(62, "Icon", _iconText);
				card.AddComponentParameter(63, "ButtonStyle", ButtonStyle.Success);
				card.CloseComponent();
			}));
			fieldset.CloseComponent();
			fieldset.CloseElement();
		}));
		builder.CloseComponent();
	}

    protected async override Task OnInitializedAsync()
	{
		_iconText = "add_circle_outline";
		_buttonText = "Create";
		_title = "Create Class";
		
		// If Id is non-empty but no record matches, the labels keep create wording, yet
		// CreateModifyClass still takes its modify branch because it checks Id alone.
		if (Id != ClassId.Empty)
		{
			SchoolClassesModel cls = await ClassDb.SelectOne(p => p.Id == Id);

			if (cls is not null)
			{
				_className = cls.ClassName;
				_clsType = cls.ClassType;	
				_iconText = "edit";
				_buttonText = "Modify";
				_title = "Modify Class";
				_isArmSupported = cls.HasArm;
			}
		}

        // Set last so that the first render after the awaited lookup already shows the filled
        // fields.
        _isVisible = true;
	}

	private async Task CreateModifyClass()
	{
		// The name is checked before the type, and each failure shows an alert and returns before
		// the modal is closed, so the user can correct the form.
		if (string.IsNullOrWhiteSpace(_className))
		{
			WeakReferenceMessenger.Default.Send(new AlertModalModel()
			{
				Title = "Empty Class name",
				Message = "Class name cannot be empty",
				OkText = "Ok"
			});
			return;
		}

		if (_clsType == ClassTypeEnum.None)
		{
			WeakReferenceMessenger.Default.Send(new AlertModalModel()
			{
				Title = "Class Type",
				Message = "Kindly select Class type",
				OkText = "Ok"
			});
			return;
		}

		// Close the modal that called this component
		WeakReferenceMessenger.Default.Send(new ModalModel()
		{
			Close = true
		});
        
		// The modify branch reads the record again and copies it with a with expression, so the
		// fields not on the form, such as LicenseId and Added, keep their stored values.
		SchoolClassesModel cls;
		if (Id != ClassId.Empty)
		{
			cls = await ClassDb.SelectOne(p => p.Id == Id);

			// The modal is already closed at this point, so a missing record only shows an info
			// alert and nothing is written.
			if (cls is null)
			{
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                {
                    AllowClose = false,
                    AlertStyle = AlertStyle.Info,
                    Variant = Variant.Filled,
                    Message = "Error getting class details"
                });

                return;
            }

            cls = cls with
			{
				ClassName = _className,
                ClassType = _clsType,
				LastModified = default,
				HasArm = _isArmSupported
            };
        }
		else
		{
			// A new record gets a fresh Id, the licence from the session and the local time as
			// Added.
			cls = new()
			{
				Id = ClassId.New(),
				LicenseId = SessionVariables.LicenseId,
				Added = DateTime.Now,
				ClassType = _clsType,
				ClassName = _className,
				LastModified = default,
				HasArm = _isArmSupported
            };
        }

        // Update is called for both new and modified records.
        await ClassDb.Update(cls);
        // The sync is started without being awaited, so the messages below go out without waiting
        // for it, and its exceptions do not reach this method.
        Sync.SynchroniseClass().SafeFireAndForget();
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel()
        {
	        IsActionSuccessful = true
        });

        // The wording depends on Id alone: for example, an empty Id gives "Class Added", and any
        // other Id gives "Class Modified".
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
        {
            Message = $"Class {(Id == ClassId.Empty ? "Added" : "Modified")}" ,
            AllowClose = true,
            AlertStyle = AlertStyle.Success,
            Variant = Variant.Filled
        });
    }
}
