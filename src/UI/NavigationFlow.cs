/*
 * Keeps an ordered list of page types and a cursor into it, starting at the first page. Next and
 * Previous move the cursor and throw rather than pass either end.
 */
using System;
using System.Windows.Controls;

namespace Configurator.UI
{
    internal class NavigationFlow
    {
        private readonly Type[] _pages;
        private int _position;

        private NavigationFlow(params Type[] pages)
        {
            _pages = pages;
        }

        public bool IsFirst => _position == 0;
        public bool IsLast => _position == _pages?.Length - 1;
        public Type Page => _pages[_position];

        /// <summary>
        /// The factories take one to three Page types, so a flow always has at least one page. A
        /// single-page flow is both first and last.
        /// </summary>
        public static NavigationFlow Create<T1>() where T1 : Page
        {
            return new NavigationFlow(typeof(T1));
        }

        public static NavigationFlow Create<T1, T2>() where T1 : Page where T2 : Page
        {
            return new NavigationFlow(typeof(T1), typeof(T2));
        }

        public static NavigationFlow Create<T1, T2, T3>() where T1 : Page where T2 : Page where T3 : Page
        {
            return new NavigationFlow(typeof(T1), typeof(T2), typeof(T3));
        }

        public void Next()
        {
            // For Create<A, B, C>, the cursor can reach 2, where IsLast is true and a further Next
            // throws.
            if (_position == _pages.Length - 1)
            {
                throw new IndexOutOfRangeException("Cannot navigate to next page. The current flow is at the last position");
            }

            _position++;
        }

        public void Previous()
        {
            if (_position == 0)
            {
                throw new IndexOutOfRangeException("Cannot navigate to previous page. The current flow is at the first position");
            }

            _position--;
        }
    }
}
