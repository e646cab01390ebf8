/*
 * Checks ViewModelBase notifications through a small subclass that exposes its protected helpers.
 * The subclass offers a setter that passes no property name, a SetName that names the property and
 * returns SetPropertyValue's result, and raise methods that call OnPropertyChanged with an
 * expression or a plain string.
 */
using System.Collections.Generic;
using Brarovo.UpdateLoader.MVVM;
using Xunit;

namespace Brarovo.UpdateLoader.Tests.MVVM {
    /// <summary>
    /// Проверки уведомлений об изменении свойств в <see cref="ViewModelBase" />.
    /// </summary>
    public class ViewModelBaseTests {
        #region Nested Types

        private sealed class PersonViewModel : ViewModelBase {
            private string name;

            public string Name {
                get { return name; }
                set { SetPropertyValue(ref name, value); }
            }

            public bool SetName(string value) {
                return SetPropertyValue(ref name, value, "Name");
            }

            public void RaiseName() {
                // The expression form raises the event with the property's name, "Name" here.
                OnPropertyChanged(() => Name);
            }

            public void RaiseByName(string propertyName) {
                // A string name is raised as given, even when no property with that name exists,
                // as "Age" shows.
                OnPropertyChanged(propertyName);
            }
        }

        #endregion

        #region Tests

        [Fact]
        public void RaisesPropertyChangedWithThePropertyName() {
            var viewModel = new PersonViewModel();
            var raised = new List<string>();
            // The handler reads Name when the event fires, so the recorded value shows the field
            // is stored before notification.
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName + "=" + ((PersonViewModel) sender).Name);

            viewModel.Name = "Ann";
            viewModel.RaiseName();
            viewModel.RaiseByName("Age");

            Assert.Equal(new[] {"Name=Ann", "Name=Ann", "Age=Ann"}, raised);
        }

        [Fact]
        public void SetPropertyValueWithAnEqualValueRaisesNothing() {
            var viewModel = new PersonViewModel {Name = "Ann"};
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // An equal value returns false and raises nothing; only the real change to a new value
            // is reported.
            Assert.False(viewModel.SetName("Ann"));
            Assert.True(viewModel.SetName("Bob"));
            Assert.Equal(new[] {"Name"}, raised);
        }

        #endregion
    }
}
