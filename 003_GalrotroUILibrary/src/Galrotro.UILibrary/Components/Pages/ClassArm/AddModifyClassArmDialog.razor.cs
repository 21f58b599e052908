/*
 * Shows a Radzen form for creating a class arm, or editing one when the route supplies a non-empty
 * arm Id. OnInitializedAsync loads the classes that have arms into the dropdown and, when editing,
 * fills the name and class from the stored arm and switches the labels to modify wording. The
 * button runs CreateModifyClass, which checks the input, closes the modal, and then builds either
 * a new ClassArmsModel or an edited copy of the stored one. It saves that model, starts a
 * class-arm sync without awaiting it, and reports the result through WeakReferenceMessenger
 * messages.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.ClassArm
{
    [Authorize]
    [Route("/Dialogs/AddModifyClassArm/{Id}")]
    public class AddModifyClassArmDialog : ComponentBase
    {
        /// <summary>
        /// Serves as both the heading above the class dropdown and the dropdown's placeholder.
        /// </summary>
        const string _defaultValue = "Select Class";

        #region PARAM, INJECT, VARIABLES

        /// <summary>
        /// ClassArmId.Empty means create mode, and any other value means edit mode, both here and
        /// in CreateModifyClass.
        /// </summary>
        [Parameter]
        public ClassArmId Id { get; set; }


        [Inject]
        UserLocalData SessionVariables { get; set; }

        [Inject]
        IClientServerSynchronise Sync { get; set; }

        [Inject]
        ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }

        [Inject]
        ILocalDataAccess<ClassArmsModel> ArmsDb { get; set; }

        /// <summary>
        /// These fields hold the form state that BuildRenderTree reads on each render, and the two
        /// ValueChanged callbacks write the user's edits back into _classArmName and _classId.
        /// </summary>
        string _title = string.Empty;
        string _classArmName = string.Empty;
        string _buttonText = string.Empty;
        string _iconText = string.Empty;
        /// <summary>
        /// Stays false until OnInitializedAsync finishes, so the fieldset stays hidden while
        /// classes and the existing arm are loading.
        /// </summary>
        bool _isVisible = false;
        ClassId _classId;
        List<SchoolClassesModel> _allClasses = [];

        #endregion

        #region LAYOUT

        /// <summary>
        /// The sequence numbers are fixed per source position so Blazor can diff renders; gaps such
        /// as 12, 20, 29 and 41 are allowed as long as the numbers keep increasing within each
        /// builder.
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
                    card.AddComponentParameter(11, "Text", "Class Arm Name");
                    card.CloseComponent();
                    card.OpenComponent<RadzenTextBox>(13);
                    card.AddComponentParameter(14, "Placeholder", "Enter Class Arm name");
                    card.AddComponentParameter(15, "class", "form-control");
                    card.AddComponentParameter(16, "aria-label", "Class name");
                    card.AddComponentParameter(17, "Value", _classArmName);
                    card.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _classArmName = value));
                    card.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => _classArmName));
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
                    card.AddComponentParameter(28, "Text", _defaultValue);
                    card.CloseComponent();
                    // ValueProperty "Id" makes the selected value the Id of a SchoolClassesModel,
                    // and TextProperty "ClassName" supplies the shown label.
                    card.OpenComponent<RadzenDropDown<ClassId>>(30);
                    card.AddComponentParameter(31, "Data", _allClasses);
                    card.AddComponentParameter(32, "TextProperty", "ClassName");
                    card.AddComponentParameter(33, "class", "form-control");
                    card.AddComponentParameter(34, "ValueProperty", "Id");
                    card.AddComponentParameter(35, "Placeholder", _defaultValue);
                    card.AddComponentParameter(36, "Name", "ClassName");
                    // The dropdown is disabled when no class with HasArm set was found, so no
                    // class can be picked.
                    card.AddComponentParameter(37, "Disabled", _allClasses.Count <= 0);
                    card.AddComponentParameter(38, "Value", _classId);
                    card.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<ClassId>(this, value => _classId = value));
                    card.AddComponentParameter(40, "ValueExpression", (Expression<Func<ClassId>>)(() => _classId));
                    card.CloseComponent();
                }));
                fieldset.CloseComponent();
                fieldset.CloseElement();

                fieldset.OpenElement(42, "div");
                fieldset.AddAttribute(43, "class", "text-alignt: end");
                fieldset.OpenComponent<RadzenCard>(44);
                fieldset.AddAttribute(45, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenButton>(46);
                    card.AddComponentParameter(47, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateModifyClass));
                    card.AddComponentParameter(48, "Text", _buttonText);
                    card.AddComponentParameter(49, "Icon", _iconText);
                    card.AddComponentParameter(50, "ButtonStyle", ButtonStyle.Success);
                    card.CloseComponent();
                }));
                fieldset.CloseComponent();
                fieldset.CloseElement();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Both validation checks return before the modal is closed, so the user can correct the
        /// input in place; after the close message, every outcome is reported as an
        /// AlertDisplayModel instead.
        /// </summary>
        async Task CreateModifyClass()
        {
            if (string.IsNullOrWhiteSpace(_classArmName))
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Empty Arm name",
                    Message = "Arm name cannot be empty",
                    OkText = "Ok",
                });

                return;
            }

            // Covers a dropdown that was never changed, assuming the unselected value compares
            // equal to ClassId.Empty.
            if (_classId == ClassId.Empty)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Class",
                    Message = "Kindly select Class",
                    OkText = "Ok",
                });

                return;
            }

            //close modal
            WeakReferenceMessenger.Default.Send(new ModalModel() { Close = true });

            // get arms
            ClassArmsModel model;
            // Edit mode reloads the arm by Id rather than reusing the one read at initialisation,
            // then applies the form values to it.
            if (Id != ClassArmId.Empty)
            {
                model = await ArmsDb.SelectOne(p => p.Id == Id);
                // The arm can be missing even though the form showed Create labels, because
                // OnInitializedAsync keeps the create wording when its own lookup finds nothing,
                // while Id is still non-empty here.
                if (model == null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                    {
                        AllowClose = false,
                        AlertStyle = AlertStyle.Info,
                        Variant = Variant.Filled,
                        Message = "Error getting class details"
                    });
                    return;
                }

                // The record copy keeps Id, LicenseId and Added from the stored arm, and it resets
                // LastModified to its default.
                model = model with
                {
                    Name = _classArmName,
                    ClassId = _classId,
                    LastModified = default,
                };

            }
            else
            {
                // The duplicate check runs only when adding and needs an exact name match within
                // the same class; for example, a second "A" under the same ClassId stops here,
                // while "A" under another class is allowed.
                var checkArm = await ArmsDb.SelectOne(p => p.ClassId == _classId && p.Name == _classArmName);
                if (checkArm != null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                    {
                        Message = "Arm already exist",
                        AllowClose = true,
                        AlertStyle = AlertStyle.Success,
                        Variant = Variant.Filled
                    });
                    return;
                }

                // A new arm gets a fresh Id, the session's LicenseId and the local time as Added.
                model = new ClassArmsModel
                {
                    Id = ClassArmId.New(),
                    LicenseId = SessionVariables.LicenseId,
                    Added = DateTime.Now,
                    ClassId = _classId,
                    Name = _classArmName,
                    LastModified = default,
                };
            }
            
            //call method to save
            await ArmsDb.Update(model);

            // The sync task is not awaited, so the success messages below go out right after the
            // local save, whatever the sync's outcome.
            Sync.SynchroniseClassArm().SafeFireAndForget();

            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel
            {
                IsActionSuccessful = true
            });

            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = $"Class Arm {(Id == ClassArmId.Empty ? "Added" : "Modified")}",
                AllowClose = true,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled
            });

        }
        #endregion

        #region EVENT METHODS

        protected async override Task OnInitializedAsync()
        {
            // The create wording is set first and replaced only when an existing arm is actually
            // found.
            _iconText = "add_circle_outline";
            _buttonText = "Create";
            _title = "Create Class Arm";

            // Only classes with HasArm true are offered, sorted by ClassName for the dropdown.
            var resp = await ClassDb.Select(p => p.HasArm == true);

            _allClasses = [.. resp.OrderBy(p => p.ClassName)];


            if (Id != ClassArmId.Empty)
            {
               var arm = await ArmsDb.SelectOne(p => p.Id == Id);
                if (arm != null)
                {
                    _classArmName = arm.Name;
                    _classId = arm.ClassId;

                    _iconText = "edit";
                    _buttonText = "Modify";
                    _title = "Modify Arm";
                }
            }

            // Set last, so the form appears only after the class list and any edit values are in
            // place.
            _isVisible = true;
        }

        #endregion
    }
}
