/*
 * Switches between UI pages listed in reference, each of which has a PageType and a GameObject.
 * Validate must run first: it registers the pages whose object has a PageBehaviour. Registered
 * pages animate with Show and Fade, while the other pages are simply activated or deactivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Enums;
using Scripts.Models;
using Scripts.UI;
using UnityEngine;

namespace Scripts.Controller
{
    [Serializable]
    public class PageController
    {
        public PageType current;

        public List<Page> reference;

        private readonly Dictionary<PageType, PageBehaviour> _register = new Dictionary<PageType, PageBehaviour>();

        public void Open(PageType pageType)
        {
            // Opening the page that is already current does nothing.
            if (current.Equals(pageType))
            {
                return;
            }

            current = pageType;
            reference.ForEach(x =>
            {
                var needOpen = x.Type.Equals(current);
                if (needOpen)
                {
                    // The target's object is activated before Show; registered pages that close
                    // are faded here, not deactivated.
                    x.GameObject.SetActive(true);
                }
                
                if (_register.TryGetValue(x.Type, out var page))
                {
                    if (needOpen)
                    {
                        page.Show();
                    }
                    else
                    {
                        page.Fade();
                    }
                }
                else
                {
                    x.GameObject.SetActive(needOpen);
                }
            });
        }

        public void Validate()
        {
            reference.ForEach(x =>
            {
                var pageBehaviour = x.GameObject.GetComponent<PageBehaviour>();
                if (pageBehaviour != null)
                {
                    // Dictionary.Add throws on a repeated type, so each PageType may appear once
                    // in reference and Validate may run only once.
                    _register.Add(x.Type, pageBehaviour);
                }
            });
        }

        public void Close(PageType pageType)
        {
            if (current.Equals(pageType))
            {
                // current is cleared only if it was the closed page, which lets a later Open
                // reopen it.
                current = PageType.NONE;
            }
            if (_register.TryGetValue(pageType, out var page))
            {
                page.Fade();
            }
            else
            {
                // An unregistered page is found as the first matching entry; a type with no entry
                // is ignored.
                reference.FirstOrDefault(x => x.Type.Equals(pageType))?.GameObject.SetActive(false);
            }
        }
    }
}
