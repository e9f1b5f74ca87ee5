/*
 * Unit tests for the script language: each test compiles source text with AseEvaluator and runs it
 * in a new AseContext against one shared context list. Because of that shared list, globals set by
 * one Run stay visible to later Runs in the same test, while locals do not. The test class is
 * itself the macro store and the debugger handed to the engine: GetMacro compiles macro text from
 * a table the tests fill, and DebugPrint collects the error lines the tests assert on. The second
 * namespace runs scripts through a project file, a window and its project context, without drawing
 * anything.
 */
using System.Collections.Generic;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using Xunit;

namespace Embedded.Tests.PelteMex
{
    /// <summary>
    /// Scripts compiled by AseEvaluator and run by the engine's contexts through AseContextList,
    /// with the built-in actions registered and macros served from a name-to-script table.
    /// </summary>
    public class ScriptEngineTests : IAseMacroStore, IAseDebugger
    {
        private readonly AseEvaluator _evaluator = new AseEvaluator();
        private readonly AseEngine _engine;
        private readonly AseContextList _contexts;
        /// <summary>
        /// Maps a macro name to its script text followed by its parameter names, e.g. Twice maps to
        /// the script and then "value".
        /// </summary>
        private readonly Dictionary<string, string[]> _macros = new Dictionary<string, string[]>();
        /// <summary>
        /// Holds every DebugPrint line in arrival order; the tests check the count and the
        /// prefixes.
        /// </summary>
        private readonly List<string> _debugOutput = new List<string>();

        public ScriptEngineTests()
        {
            _engine = new AseEngine(this);
            _engine.AddBuiltIns();
            _engine.SetDebugger(this);
            // One list for the whole test, shared by every Run and Expression call.
            _contexts = new AseContextList(_engine);
        }

        private object Run(string script)
        {
            AstScriptBlock node = _evaluator.EvaluateScript(script);
            // On a compile failure, the assertion shows the evaluator's error text.
            Assert.True(node != null, _evaluator.Error);
            return new AseContext(_engine).Evaluate(_contexts, node);
        }

        private object Expression(string expression)
        {
            // Compiles a single expression rather than a block of statements.
            AstNode node = _evaluator.EvaluateExpression(expression);
            Assert.True(node != null, _evaluator.Error);
            return new AseContext(_engine).Evaluate(_contexts, node);
        }

        [Fact]
        public void ProjectMacroIsCalledWithArgumentsAndReturnsItsValue()
        {
            _macros["Twice"] = new[] { "RETURN value * 2", "value" };
            _macros["Quad"] = new[] { "RETURN Twice(Twice(value))", "value" };

            // Quad(3) is Twice(Twice(3)) = Twice(6) = 12; numbers come back as doubles.
            Assert.Equal(12.0, Run("x = Quad(3)\r\nx"));
            Assert.Equal(7.0, Run("Twice(3) + 1"));
        }

        [Fact]
        public void SingleExpressionEvaluates()
        {
            Assert.Equal("abc3", Expression("\"abc\" + StringLength(\"xyz\")"));
            // "he" equals "HE" because string comparison ignores case.
            Assert.Equal(true, Expression("Left(\"hello\", 2) = \"HE\""));
            // Values convert to the parameter's type: a number to text, a list to its text.
            Assert.Equal("12", Expression("Left(12345, 2)"));
            Assert.Equal("LIST[2]", Expression("ToUpper(NewList(1, 2))"));
        }

        [Theory]
        [InlineData("2 + 3 * 4", 14.0)]              // * before +
        [InlineData("(2 + 3) * 4", 20.0)]            // a group first
        [InlineData("7 % 4 * 2", 6.0)]               // % and * share a level, left to right
        [InlineData("100 / 10 / 5", 2.0)]            // left associative
        [InlineData("10 - 4 - 3", 3.0)]              // left associative
        [InlineData("2 ^ 3 ^ 2", 512.0)]             // right associative
        [InlineData("2 * 3 ^ 2", 18.0)]              // ^ before *
        [InlineData("-2 ^ 2", 4.0)]                  // negation binds tighter than ^
        [InlineData("2 - -3", 5.0)]                  // negation after an operator
        [InlineData("1 + 2 < 4", true)]              // + before <
        [InlineData("1 < 2 = 2 < 3", true)]          // < before =
        [InlineData("2 <> 3", true)]
        [InlineData("2 != 2", false)]
        [InlineData("3 >= 3 AND 3 <= 2", false)]     // comparisons before AND
        [InlineData("TRUE OR FALSE AND FALSE", true)] // AND before OR
        [InlineData("NOT FALSE AND FALSE", false)]   // NOT before AND
        [InlineData("\"a\" + 1 + 2", "a12")]         // strings join left to right
        [InlineData("\"abc\" < \"ABD\"", true)]      // strings compare without case
        public void OperatorsFollowPrecedenceAndAssociativity(string expression, object expected)
        {
            // Numeric results come back as doubles, e.g. 2 ^ 3 ^ 2 = 2 ^ 9 = 512.
            Assert.Equal(expected, Expression(expression));
        }

        [Fact]
        public void LocalsStayInTheirContextAndGlobalsAreShared()
        {
            Run("GLOBAL shared = 5\r\nlocalOnly = 1");

            // The global set by the earlier Run is seen here, 5 + 1 = 6, while the earlier local
            // reads as null.
            Assert.Equal(6.0, Run("shared + 1"));
            Assert.Null(Run("localOnly"));

            // A macro runs in its own frame: it sees globals, not the caller's locals, and its
            // locals end with it.
            _macros["Peek"] = new[] { "inner = 1\r\nRETURN IIf(callerLocal = NULL, shared, -1)" };
            // callerLocal is not visible inside Peek, so IIf returns the global 5.
            Assert.Equal(5.0, Run("callerLocal = 2\r\nPeek()"));
            // inner was set inside Peek and is gone after it returns.
            Assert.Null(Run("x = Peek()\r\ninner"));
        }

        [Fact]
        public void IfElseIfElseChoosesOneBranch()
        {
            // i = 0 takes ELSE (c), i = 1 takes the IF (a) and i = 2 takes the ELSEIF (b), giving
            // "cab".
            Assert.Equal("cab", Run(
                "s = \"\"\r\n" +
                "LOOP i = 0 TO 2\r\n" +
                "  IF i = 1\r\n" +
                "    s = s + \"a\"\r\n" +
                "  ELSEIF i = 2\r\n" +
                "    s = s + \"b\"\r\n" +
                "  ELSE\r\n" +
                "    s = s + \"c\"\r\n" +
                "  END\r\n" +
                "END\r\n" +
                "s"));
        }

        [Fact]
        public void LoopsLeaveOnBreakAndSkipOnContinue()
        {
            // i = 3 is skipped and i = 6 breaks, so s = 1 + 2 + 4 + 5 = 12; in the second script
            // the outer loop still runs three times, n going 0, 2, 4, 6.
            Assert.Equal(12.0, Run(
                "s = 0\r\n" +
                "LOOP i = 1 TO 10\r\n" +
                "  IF i = 3\r\n" +
                "    CONTINUE\r\n" +
                "  END\r\n" +
                "  IF i > 5\r\n" +
                "    BREAK\r\n" +
                "  END\r\n" +
                "  s = s + i\r\n" +
                "END\r\n" +
                "s"));

            // BREAK leaves only the inner loop.
            Assert.Equal(6.0, Run(
                "n = 0\r\n" +
                "LOOP WHILE n < 6\r\n" +
                "  LOOP FOR k = 0, k < 10, k += 1\r\n" +
                "    BREAK\r\n" +
                "  END\r\n" +
                "  n += 2\r\n" +
                "END\r\n" +
                "n"));
        }

        [Fact]
        public void UnknownActionAndWrongArgumentCountAreReportedAndTheScriptGoesOn()
        {
            // Both failing calls are skipped with a message, and the value of the last line is
            // returned.
            Assert.Equal("done", Run("Frobnicate(1)\r\nLeft(\"abc\")\r\n\"done\""));

            Assert.Equal(2, _debugOutput.Count);
            Assert.StartsWith("Action/Macro 'Frobnicate' not found. Line 1: 'Frobnicate(1)'", _debugOutput[0]);
            // Calling Left with one argument is reported in the same "not found" form as an
            // unknown name.
            Assert.StartsWith("Action/Macro 'Left' not found. Line 2: 'Left(\"abc\")'", _debugOutput[1]);
        }

        [Fact]
        public void AFailingActionIsReportedAndTheScriptGoesOn()
        {
            // missing was never set and ToLower fails on it; only one message is printed.
            Assert.Equal("done", Run("s = ToLower(missing)\r\n\"done\""));

            Assert.Single(_debugOutput);
            Assert.StartsWith("Action 'ToLower' failed", _debugOutput[0]);
        }

        [Fact]
        public void AddAssignOnANewVariableStartsItFromTheValue()
        {
            // count starts absent, so the first += gives 2 and the second gives 5.
            Assert.Equal(5.0, Run("count += 2\r\ncount += 3\r\ncount"));
        }

        [Fact]
        public void InsertingATableRowKeepsTheRowsAfterIt()
        {
            // After inserting at row 2, the value written at row 3 is found at row 4.
            Assert.Equal("c", Run(
                "t = NewTable()\r\n" +
                "t[1, 1] = \"a\"\r\n" +
                "t[2, 1] = \"b\"\r\n" +
                "t[3, 1] = \"c\"\r\n" +
                "InsertTableRow(t, 2)\r\n" +
                "t[4, 1]"));
        }

        [Theory]
        [InlineData("x = (1 + 2\r\n", "Line 1: Expected ')'")]
        [InlineData("a = 1\r\nb = \"open\r\nc = 2", "Line 2: Unterminated string")]
        [InlineData("IF a > 1\r\n  b = 2\r\n", "Line 1: IF without END")]
        [InlineData("x = 1 +\r\n", "Line 1: Unexpected end of line")]
        [InlineData("x = Left(\"a\", 1\r\n", "Line 1: Expected ')' after the arguments of Left")]
        [InlineData("\r\n\r\nEND", "Line 3: Unexpected 'END'")]
        [InlineData("y = 1.2.3", "Line 1: Bad number '1.2.3'")]
        public void SyntaxErrorsAreReportedWithTheirLine(string script, string error)
        {
            Assert.Null(_evaluator.EvaluateScript(script));
            Assert.Equal(error, _evaluator.Error);
        }

        #region IAseMacroStore, IAseDebugger

        /// <summary>
        /// Returns false for a name not in the table, which leads to the "not found" message.
        /// Otherwise it compiles macro[0] on each lookup and makes one object-typed parameter per
        /// remaining entry, so an entry of length 2 yields one parameter.
        /// </summary>
        public bool GetMacro(string name, out AstNode execNode, out AseParamInfo[] paramArray)
        {
            execNode = null;
            paramArray = null;
            if (!_macros.TryGetValue(name, out string[] macro))
                return false;

            execNode = _evaluator.EvaluateScript(macro[0]);
            paramArray = new AseParamInfo[macro.Length - 1];
            for (int i = 1; i < macro.Length; i++)
                paramArray[i - 1] = new AseParamInfo(typeof(object), null, macro[i], null);
            return true;
        }

        public void DebugPrint(string str)
        {
            _debugOutput.Add(str);
        }

        /// <summary>
        /// Returning true lets every node run.
        /// </summary>
        public bool ShouldExecute(AseContext context, AstNode currentNode)
        {
            return true;
        }

        public void NotifyContextChanged(DebuggerContextChangeType notifyType, AseContext context)
        {
        }

        public void BreakScriptExecution()
        {
        }

        #endregion
    }
}

namespace Embedded.Tests.PelteMexAtoms
{
    using System;
    using System.Drawing;
    using System.IO;
    using global::PelteMex.Atom;
    using global::PelteMex.Atom.Render;
    using ProjectSys;

    /// <summary>
    /// The script jobs as the program runs them: a button's event and a single expression through
    /// the window's project context, calling a macro of the project.
    /// </summary>
    [Collection("AtomModelJobs")]
    public class ScriptProjectJobTests
    {
        /// <summary>
        /// The renderer registry is shared across test classes, so the type is registered only when
        /// Atom has no renderer yet; this static constructor runs once for the class.
        /// </summary>
        static ScriptProjectJobTests()
        {
            if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
                AtomRendererFactory.Register<global::PelteMex.Atom.Atom, NoDrawRenderer>();
            // The host reports the pointer, which the window reads when an exclusive script starts.
            global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMousePositionGetter(() => Point.Empty);
            global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMouseButtonsGetter(() => global::PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.None);
        }

        [Fact]
        public void ButtonEventAndExpressionRunThroughTheProjectContext()
        {
            string path = Path.Combine(Path.GetTempPath(), "scripts-" + Guid.NewGuid().ToString("N") + ".mpa");
            try
            {
                var manager = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = path, Type = ProjectFileType.Activity });
                var record = (MpsPage)manager.RootProject.Add(new MpsPage("board"));
                manager.RootProject.AddMacro(new MpsMacro("Twice", null, "RETURN value * 2", new[] { "value" }));
                var context = new MpsContext(manager, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
                var host = new HeadlessHost();
                var window = new MainWindow(new BareAppMngr(), context, host, new HeadlessDC());
                host.MainWindow = window;
                window.BoundingBox = new Rectangle(0, 0, 800, 600);

                var made = new Page(window) { Name = "board" };
                made.AddChild(new Button(window) { Name = "go", Text = "Go" });
                Assert.True(record.SavePage(made));
                // Opening the page by its record id loads the saved page, whose first child is the
                // button.
                Assert.NotNull(window.PageOpen(record.RecordID));
                var button = window.CurrentPage.Children[0];

                // Odd i add i and even i add Twice(i): 1 + 4 + 3 + 8 = 16. thisObject is the
                // button named go, giving "GO 16".
                var selected = new ScriptEvent(ScriptEventType.Selected,
                    "total = 0\r\n" +
                    "LOOP i = 1 TO 4\r\n" +
                    "  IF i % 2 = 0\r\n" +
                    "    total += Twice(i)\r\n" +
                    "  ELSE\r\n" +
                    "    total += i\r\n" +
                    "  END\r\n" +
                    "END\r\n" +
                    "GLOBAL result = ToUpper(thisObject) + \" \" + total");
                Assert.True(window.ExecuteEvent(selected, new[] { new EventObjectSetting(EventObjectType.ThisObject, button) }));
                // Steps the context until it is no longer running; the cap of 1000 fails the test
                // instead of letting it spin forever.
                for (int steps = 0; context.IsRunning; steps++)
                {
                    Assert.True(steps < 1000);
                    context.Update();
                }

                context.SetCurrentPage(record);
                Assert.Equal("GO 16", context.GetVariable("result").Var.Value);
                // Evaluates with the button as the object: Twice(3) + 1 = 7.
                Assert.Equal(7.0, window.EvaluateExpression("Twice(3) + 1", button));
                manager.Close();
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary project file is always
                // removed.
                File.Delete(path);
            }
        }
    }
}
