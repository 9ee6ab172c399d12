/*
 * Fades a control in or out by animating its Opacity between 0 and 1 over 150 ms, using two
 * storyboards that run against the parent control. A finished fade-out sets the element's
 * Visibility to Hidden. Show stops any fade-out still running, makes the element visible at zero
 * opacity and then starts the fade-in, so Hide and Show may be called in any order.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace JaldeBexGuiWpf {

    public class ControlVisibilityAnimator {
        Storyboard _storyboardHide;
        Storyboard _storyboardShow;
        UIElement _uiElement;
        Control _parentControl;

        public ControlVisibilityAnimator(Control parentControl, Control uiElement) {
            _uiElement = uiElement;
            _parentControl = parentControl;
            _storyboardHide = new Storyboard();
            _storyboardShow = new Storyboard();
            _storyboardHide.Completed += new EventHandler(_storyboardHide_Completed);
            DoubleAnimation animationShow = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(150));
            DoubleAnimation animationHide = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(150));
            _storyboardHide.Children.Add(animationHide);
            _storyboardShow.Children.Add(animationShow);
            // The animations target the element by name, so the element needs a Name that the
            // parent control's namescope resolves when Begin is called with the parent.
            Storyboard.SetTargetName(animationShow, uiElement.Name);
            Storyboard.SetTargetProperty(animationShow, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTargetName(animationHide, uiElement.Name);
            Storyboard.SetTargetProperty(animationHide, new PropertyPath(UIElement.OpacityProperty));
        }

        public void Hide() {
            // Begin is called with isControllable set to true because Stop in Show only affects a
            // controllable storyboard.
            _storyboardHide.Begin(_parentControl, true);
        }

        public void Show() {
            // A fade-out still running is stopped, so its Completed does not hide the element.
            _storyboardHide.Stop(_parentControl);
            // Visibility is restored here because a completed fade-out left the element Hidden;
            // opacity starts at 0 to match the fade-in's start value.
            _uiElement.Opacity = 0;
            _uiElement.Visibility = Visibility.Visible;
            // Once the fade-in ends, the storyboard's default hold-end behaviour keeps Opacity at
            // 1, and Hide then animates it from 1 down to 0.
            _storyboardShow.Begin(_parentControl);
        }

        void _storyboardHide_Completed(object sender, EventArgs e) {
            _uiElement.Visibility = Visibility.Hidden;
        }
      
    }
}
