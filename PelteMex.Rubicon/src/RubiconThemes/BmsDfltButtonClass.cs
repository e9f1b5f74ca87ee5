/*
 * Defines six default button looks for a class that lets the user pick a style set. Each look is a
 * DfltButton subclass registered in the ColorIndex group with 100 and a third number: none for the
 * first, then 1 to 5. The looks differ only in display name and in the Shape stored in _prop:
 * rectangle, three rounded-rectangle variants, oval and capsule. Every look starts with a white
 * background, a black border and a border width of 2. All drawing goes through DfltButton.Draw,
 * which passes the subclass defaults and the caller's props and state to
 * ThemeHelper.DrawThemeShape.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class BmsDfltButtonClass : ThemeButtonClass
    {
        //-------------------------------------------------------
        // Constructor
        //-------------------------------------------------------
        public BmsDfltButtonClass(Theme theme)
            : base(theme)
        {
            _supportsStyleSet = true;  // user can select a style

            // Create all the default subclasses for this class
            AddSubClass(new DfltButton1(this, new ThemeSubClassId(ThemeSubClassGroup.ColorIndex, 100)));
            // Same group and 100 as the first look; the third number, 1 to 5, follows registration
            // order for the remaining five looks.
            AddSubClass(new DfltButton2(this, new ThemeSubClassId(ThemeSubClassGroup.ColorIndex, 100, 1)));
            AddSubClass(new DfltButton3(this, new ThemeSubClassId(ThemeSubClassGroup.ColorIndex, 100, 2)));
            AddSubClass(new DfltButton4(this, new ThemeSubClassId(ThemeSubClassGroup.ColorIndex, 100, 3)));
            AddSubClass(new DfltButton5(this, new ThemeSubClassId(ThemeSubClassGroup.ColorIndex, 100, 4)));
            AddSubClass(new DfltButton6(this, new ThemeSubClassId(ThemeSubClassGroup.ColorIndex, 100, 5)));
        }

        //-------------------------------------------------------
        // Default Button Class
        //-------------------------------------------------------
        private class DfltButton : ThemedButton
        {
            //-------------------------------------------------------
            // Constructor
            //-------------------------------------------------------
            public DfltButton(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
            }

            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // Passes this subclass's stored defaults in _prop alongside the caller's props and
                // state. Nothing else is drawn here, so the final shape, colours and border all
                // come from DrawThemeShape.
                ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
            }      
        }

		//-------------------------------------------------------
		// Default Button class 1
		//-------------------------------------------------------
		private class DfltButton1 : DfltButton
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public DfltButton1( ThemeClass themeClass, ThemeSubClassId id ) 
				: base( themeClass, "Rectangle Button", id ) {

				// Store the default property values of the ButtonType1 subclass
				_prop.BgColor = new ThemeColorRef( Color.White, 0 );
				// Both colour refs in these constructors take a fixed Color together with the
				// number 0. The window and edit classes instead use refs with a null colour.
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0 );
				_prop.BorderWidth = 2;
                // Square corners; this is the only look in the class using ShapeType.Rectangle.
                _prop.Shape = ShapeType.Rectangle;
			}
		}

		//-------------------------------------------------------
		// Default Button class 2
		//-------------------------------------------------------
		private class DfltButton2 : DfltButton
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public DfltButton2( ThemeClass themeClass, ThemeSubClassId id ) 
				: base( themeClass, "Rounded Button 1", id ) {

				// Store the property values of the ButtonType2 subclass
				_prop.BgColor = new ThemeColorRef( Color.White, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0 );
				_prop.BorderWidth = 2;
                // The three rounded looks differ from each other only in this Shape value and
                // their names.
                _prop.Shape = ShapeType.RoundRectangle;
			}
		}

		//-------------------------------------------------------
		// Default Button class 3
		//-------------------------------------------------------
		private class DfltButton3 : DfltButton
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public DfltButton3( ThemeClass themeClass, ThemeSubClassId id ) 
				: base( themeClass, "Rounded Button 2", id ) {

				// Store the property values of the ButtonType3 subclass
				_prop.BgColor = new ThemeColorRef( Color.White, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0 );
				_prop.BorderWidth = 2;
				// Second rounded variant, differing from "Rounded Button 1" only in shape and
				// name.
				_prop.Shape = ShapeType.RoundRectangle2;
			}
		}

		//-------------------------------------------------------
		// Default Button class 4
		//-------------------------------------------------------
		private class DfltButton4 : DfltButton
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public DfltButton4( ThemeClass themeClass, ThemeSubClassId id ) 
				: base( themeClass, "Rounded Button 3", id ) {

				// Store the property values of the ButtonType has round corners subclass
				_prop.BgColor = new ThemeColorRef( Color.White, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0 );
				_prop.BorderWidth = 2;
                // Third rounded variant, the same RoundRectangle3 shape the Atlas theme assigns to
                // its "Gradient Fill 2" setup.
                _prop.Shape = ShapeType.RoundRectangle3;
			}
		}

		//-------------------------------------------------------
		// Default Button class 5
		//-------------------------------------------------------
		private class DfltButton5 : DfltButton
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public DfltButton5( ThemeClass themeClass, ThemeSubClassId id ) 
				: base( themeClass, "Circle Button", id ) {

				// Store the property values of the ButtonType is circle subclass
				_prop.BgColor = new ThemeColorRef( Color.White, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0 );
				_prop.BorderWidth = 2;
                // Oval shape, registered under the name "Circle Button".
                _prop.Shape = ShapeType.Oval;
			}
		}

		//-------------------------------------------------------
		// Default Button class 6
		//-------------------------------------------------------
		private class DfltButton6 : DfltButton
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public DfltButton6( ThemeClass themeClass, ThemeSubClassId id ) 
				: base( themeClass, "Capsule Button", id ) {
				
				// Store the property values of the ButtonType is capsule subclass
				_prop.BgColor = new ThemeColorRef( Color.White, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0 );
				_prop.BorderWidth = 2;
                // Capsule shape; this is the last of the six looks and is registered with third
                // number 5.
                _prop.Shape = ShapeType.Capsule;
			}
		}
    }
}
