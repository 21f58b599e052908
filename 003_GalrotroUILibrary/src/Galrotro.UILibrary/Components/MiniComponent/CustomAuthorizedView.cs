/*
 * Lets callers restrict content by role enum values instead of a role-name string.
 */
using CommonLibrary.Models;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace Galrotro.UILibrary.Components.MiniComponent
{
    public class CustomAuthorizedView : AuthorizeView
    {
        [Parameter]
        public ApplicationRoles.Roles[] Allowed { get;set; } = [];

        protected override void OnInitialized()
        {
            // Allowed values 1 and 3 give "1, 3, ", which is trimmed to "1, 3"; an empty array
            // yields an empty Roles string.
            var x = Allowed.Aggregate("", (current, a) => current + $"{(int)a}, ");
            Roles = x.TrimEnd([',', ' ']);
        }
    }
}
