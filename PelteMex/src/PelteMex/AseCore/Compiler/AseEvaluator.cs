using System;
using System.Collections.Generic;
using System.Globalization;
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Compiler
{
	/// <summary>
	/// The script parser: turns script text, read through AseTokenizer, into the AST that
	/// AseContext runs. One statement a line:
	///   name = expr, name += expr, LOCAL name [= expr], GLOBAL name [= expr], any expression
	///   IF expr / ELSEIF expr / ELSE / END
	///   LOOP WHILE expr / LOOP name = expr TO expr [STEP expr] / LOOP FOR init, expr, inc ... END
	///   RANDOM ... [OPTION ...] END, BREAK, CONTINUE, RETURN [expr], ' comment
	/// Expressions bind by the nodes' own precedence and associativity. Names are variables,
	/// name[i] and name[i][j] index them, {expr} names one at run time, and name(args) calls an
	/// action or macro. A script that does not parse gives null, with Error saying where and why.
	/// </summary>
	public class AseEvaluator
	{
		#region Token reading

		private struct Token
		{
			public AseTokenType Type;
			public string Value;
			public int Line;
			public int Start;
			public int End;
		}

		private class ParseException : Exception
		{
			public int Line;

			public ParseException(int line, string message) : base(message)
			{
				Line = line;
			}
		}

		private string _text;
		private Token _cur;
		private Token _next;

		private Token ReadToken(int pos, int line)
		{
			Token tok = new Token { Type = AseTokenType.EOP, Line = line, Start = pos, End = -1 };
			if (pos < 0)
				return tok;

			string value;
			AseTokenType type;
			int end = AseTokenizer.GetToken(_text, pos, out value, out type);
			if (end < 0 || type == AseTokenType.None)
				return tok;

			while (tok.Start < _text.Length && (_text[tok.Start] == ' ' || _text[tok.Start] == '\t' || _text[tok.Start] == '\u00A0' || _text[tok.Start] == '\u2002' || _text[tok.Start] == '\u2003'))
				tok.Start++;

			// The tokenizer's EOL token runs past a whole run of line breaks; one line break (CR LF,
			// CR or LF) is taken here, so blank lines still count.
			if (type == AseTokenType.EOL)
			{
				end = tok.Start + ((_text[tok.Start] == '\r' && tok.Start + 1 < _text.Length && _text[tok.Start + 1] == '\n') ? 2 : 1);
			}
			else if (type == AseTokenType.String && !(end - 1 > tok.Start && AseTokenizer.IsDoubleQuote(_text[end - 1])))
			{
				throw new ParseException(line, "Unterminated string");
			}

			tok.Type = type;
			tok.Value = value;
			tok.End = end;
			return tok;
		}

		private void Advance()
		{
			_cur = _next;
			_next = ReadToken(_cur.End, _cur.Type == AseTokenType.EOL ? _cur.Line + 1 : _cur.Line);
		}

		private bool IsWord(Token tok, string word)
		{
			return tok.Type == AseTokenType.Word && String.Equals(tok.Value, word, StringComparison.OrdinalIgnoreCase);
		}

		private bool IsEndOfStatement
		{
			get { return _cur.Type == AseTokenType.EOL || _cur.Type == AseTokenType.EOP || _cur.Type == AseTokenType.Comment; }
		}

		private ParseException Unexpected()
		{
			if (_cur.Type == AseTokenType.EOL || _cur.Type == AseTokenType.EOP)
				return new ParseException(_cur.Line, "Unexpected end of line");

			return new ParseException(_cur.Line, "Unexpected '" + (_cur.Type == AseTokenType.Word || _cur.Type == AseTokenType.Numeric ? _cur.Value : _cur.Type.ToString()) + "'");
		}

		private void Expect(AseTokenType type, string what)
		{
			if (_cur.Type != type)
				throw new ParseException(_cur.Line, "Expected " + what);
			Advance();
		}

		private T Node<T>(T node, int line) where T : AstNode
		{
			node.LineNumber = line;
			return node;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// The last parse error as "Line n: message" (lines from 1), or null after a good parse.
		/// </summary>
		public string Error { get; private set; }

		public int ErrorLine { get; private set; }

		public AstScriptBlock EvaluateScript(string script)
		{
			if (script == null)
				return null;

			AstScriptBlock block = new AstScriptBlock(script);
			return Parse(script, () =>
			{
				ParseStatements(block, true);
				if (_cur.Type != AseTokenType.EOP)
					throw Unexpected();
				return block;
			}) as AstScriptBlock;
		}

		public AstNode EvaluateExpression(string expression)
		{
			if (expression == null)
				return null;

			return Parse(expression, () =>
			{
				AstNode node = ParseExpression(null);
				if (_cur.Type != AseTokenType.EOP && _cur.Type != AseTokenType.EOL)
					throw Unexpected();
				return node;
			});
		}

		/// <summary>
		/// True when a loop encloses the node in its own script, so BREAK and CONTINUE have a
		/// loop to leave or go on with.
		/// </summary>
		public static bool InLoop(AstNode node)
		{
			for (AstNode parent = (node != null) ? node.Parent : null; parent != null; parent = parent.Parent)
			{
				if (parent.Type == AstType.Loop)
					return true;
			}
			return false;
		}

		#endregion

		#region Statements

		private AstNode Parse(string text, Func<AstNode> parse)
		{
			_text = text;
			Error = null;
			ErrorLine = -1;
			try
			{
				_next = ReadToken(0, 0);
				Advance();
				return parse();
			}
			catch (ParseException e)
			{
				ErrorLine = e.Line;
				Error = "Line " + (e.Line + 1) + ": " + e.Message;
				return null;
			}
		}

		private static readonly string[] _blockEnds = { "END", "ELSE", "ELSEIF", "OPTION" };

		private bool AtBlockEnd
		{
			get
			{
				foreach (string word in _blockEnds)
				{
					if (IsWord(_cur, word))
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Adds statements to the parent until a block's closing keyword or the end of the text.
		/// At the top level a closing keyword is an error.
		/// </summary>
		private void ParseStatements(AstNode parent, bool topLevel)
		{
			while (_cur.Type != AseTokenType.EOP)
			{
				if (_cur.Type == AseTokenType.EOL)
				{
					Advance();
					continue;
				}

				if (AtBlockEnd)
				{
					if (topLevel)
						throw Unexpected();
					return;
				}

				parent.Children.Add(ParseStatement());
				EndStatement(parent);
			}
		}

		/// <summary>
		/// A statement ends at its line's end; a comment after it follows it as its own node.
		/// </summary>
		private void EndStatement(AstNode parent)
		{
			if (_cur.Type == AseTokenType.Comment)
			{
				if (parent.Children.Last != null)
					parent.Children.Last.AddFlag(AstFlag.HasComment);
				parent.Children.Add(Node(new AstComment(_cur.Value), _cur.Line));
				Advance();
			}

			if (_cur.Type == AseTokenType.EOL)
				Advance();
			else if (_cur.Type != AseTokenType.EOP)
				throw Unexpected();
		}

		private AstBlock ParseBlock()
		{
			AstBlock block = Node(new AstBlock(), _cur.Line);
			EndStatement(block);
			ParseStatements(block, false);
			return block;
		}

		private void ExpectEnd(string what, int line)
		{
			if (!IsWord(_cur, "END"))
				throw new ParseException(line, what + " without END");
			Advance();
		}

		private AstNode ParseStatement()
		{
			int line = _cur.Line;

			if (_cur.Type == AseTokenType.Comment)
			{
				AstNode comment = Node(new AstComment(_cur.Value), line);
				Advance();
				return comment;
			}

			if (_cur.Type == AseTokenType.Word)
			{
				string word = _cur.Value.ToUpperInvariant();
				switch (word)
				{
					case "IF":
						Advance();
						AstNode ifNode = ParseIf(new AstIf(), line);
						ExpectEnd("IF", line);
						return ifNode;

					case "LOOP":
						Advance();
						return ParseLoop(line);

					case "RANDOM":
						Advance();
						return ParseRandom(line);

					case "BREAK":
						Advance();
						return Node(new AstBreak(), line);

					case "CONTINUE":
						Advance();
						return Node(new AstContinue(), line);

					case "RETURN":
						Advance();
						return IsEndOfStatement ? Node(new AstReturn(), line) : Node(new AstReturn(ParseExpression(null)), line);

					case "LOCAL":
					case "GLOBAL":
						Advance();
						AstVariable scoped = ParseOperand() as AstVariable;
						if (scoped == null)
							throw new ParseException(line, word + " needs a variable name");
						scoped.ExplicitScope = (word == "LOCAL") ? AstVariableScope.Local : AstVariableScope.Global;
						if (IsEndOfStatement)
							return Node(new AstAssignment(scoped, Node(new AstNull(), line)), line);
						return ParseAssignmentOrExpression(scoped, line);
				}
			}

			return ParseAssignmentOrExpression(null, line);
		}

		/// <summary>
		/// name = expr and name += expr assign; anything else is an expression statement.
		/// </summary>
		private AstNode ParseAssignmentOrExpression(AstNode target, int line)
		{
			if (target == null && ((_cur.Type == AseTokenType.Word && !IsWord(_cur, "NOT")) || _cur.Type == AseTokenType.LeftBrace))
				target = ParseOperand();

			if (target != null && target.Type == AstType.Variable)
			{
				if (_cur.Type == AseTokenType.Equal)
				{
					Advance();
					return Node(new AstAssignment(target, ParseExpression(null)), line);
				}
				if (_cur.Type == AseTokenType.Add && _next.Type == AseTokenType.Equal)
				{
					Advance();
					Advance();
					return Node(new AstAddAssign(target, ParseExpression(null)), line);
				}
			}

			if (target != null && target.Type == AstType.Variable && ((AstVariable)target).ExplicitScope != AstVariableScope.Default)
				throw new ParseException(line, "Expected '='");

			return ParseExpression(target);
		}

		/// <summary>
		/// The IF (or ELSEIF) after its keyword: condition, then block, then an ELSEIF chain or an
		/// ELSE; the caller takes the END.
		/// </summary>
		private AstNode ParseIf(AstIf ifNode, int line)
		{
			Node(ifNode, line);
			ifNode.Children.Add(ParseExpression(null));
			ifNode.Children.Add(ParseBlock());

			int elseLine = _cur.Line;
			if (IsWord(_cur, "ELSEIF"))
			{
				Advance();
				ifNode.Children.Add(ParseIf(new AstElseIf(), elseLine));
			}
			else if (IsWord(_cur, "ELSE"))
			{
				Advance();
				ifNode.Children.Add(Node(new AstElse(ParseBlock()), elseLine));
			}
			return ifNode;
		}

		private AstNode ParseLoop(int line)
		{
			AstNode loop;

			if (IsWord(_cur, "WHILE"))
			{
				Advance();
				loop = Node(new AstWhileLoop(ParseExpression(null)), line);
			}
			else if (IsWord(_cur, "FOR"))
			{
				Advance();
				AstNode init = ParseAssignmentOrExpression(null, line);
				Expect(AseTokenType.Comma, "','");
				AstNode cond = ParseExpression(null);
				Expect(AseTokenType.Comma, "','");
				loop = Node(new AstForLoop(init, cond, ParseAssignmentOrExpression(null, line)), line);
			}
			else
			{
				AstNode var = (_cur.Type == AseTokenType.Word) ? ParseOperand() : null;
				if (var == null || var.Type != AstType.Variable)
					throw new ParseException(line, "LOOP needs WHILE, FOR or a variable");
				Expect(AseTokenType.Equal, "'='");
				AstNode min = ParseExpression(null);
				if (!IsWord(_cur, "TO"))
					throw new ParseException(_cur.Line, "Expected TO");
				Advance();
				AstNode max = ParseExpression(null);
				AstNode step = null;
				if (IsWord(_cur, "STEP"))
				{
					Advance();
					step = ParseExpression(null);
				}
				loop = Node(new AstSimpleForLoop(var, min, max, step), line);
			}

			loop.Children.Add(ParseBlock());
			ExpectEnd("LOOP", line);
			return loop;
		}

		/// <summary>
		/// Each statement of a RANDOM block is one choice, unless OPTION lines group them.
		/// </summary>
		private AstNode ParseRandom(int line)
		{
			AstRandom random = Node(new AstRandom(), line);
			EndStatement(random);
			ParseStatements(random, false);

			while (IsWord(_cur, "OPTION"))
			{
				AstOption option = Node(new AstOption(), _cur.Line);
				Advance();
				EndStatement(option);
				ParseStatements(option, false);
				random.Children.Add(option);
			}

			ExpectEnd("RANDOM", line);
			return random;
		}

		#endregion

		#region Expressions

		/// <summary>
		/// Operator precedence parsing: an operator waits on the stack while the next one binds
		/// tighter (AstNode.ComparePrecendence gives 1), and is joined to its operands otherwise.
		/// </summary>
		private AstNode ParseExpression(AstNode first)
		{
			Stack<AstNode> operands = new Stack<AstNode>();
			Stack<AstNode> operators = new Stack<AstNode>();
			bool expectOperand = true;

			while (true)
			{
				if (expectOperand)
				{
					if (first != null)
					{
						operands.Push(first);
						first = null;
					}
					else if (_cur.Type == AseTokenType.Subtract || _cur.Type == AseTokenType.Not || _cur.Type == AseTokenType.Add
						|| IsWord(_cur, "NOT"))
					{
						// "-" is negation and "+" nothing before an operand.
						AstNode prefix = AstNode.Factory(_cur.Type, _cur.Value, true);
						if (prefix != null)
							operators.Push(Node(prefix, _cur.Line));
						Advance();
						continue;
					}
					else
					{
						operands.Push(ParseOperand());
					}
					expectOperand = false;
					continue;
				}

				AstNode op = ReadBinaryOperator();
				if (op == null)
					break;

				while (operators.Count > 0 && op.ComparePrecendence(operators.Peek()) == 0)
					Reduce(operands, operators);

				operators.Push(op);
				expectOperand = true;
			}

			while (operators.Count > 0)
				Reduce(operands, operators);

			return operands.Pop();
		}

		private static void Reduce(Stack<AstNode> operands, Stack<AstNode> operators)
		{
			AstNode op = operators.Pop();
			if (op is AstPrefixOperator)
			{
				op.Children.Add(operands.Pop());
			}
			else
			{
				AstNode rhs = operands.Pop();
				op.Children.Add(operands.Pop());
				op.Children.Add(rhs);
			}
			operands.Push(op);
		}

		/// <summary>
		/// Reads a binary operator, joining the two-character ones (&lt;=, &gt;=, &lt;&gt;, !=);
		/// null, with nothing read, when the expression ends here.
		/// </summary>
		private AstNode ReadBinaryOperator()
		{
			int line = _cur.Line;
			AstNode op;

			switch (_cur.Type)
			{
				case AseTokenType.LessThan:
					if (_next.Type == AseTokenType.Equal)
						op = new AstLessThanOrEqual();
					else if (_next.Type == AseTokenType.GreaterThan)
						op = new AstNotEqual();
					else
						op = new AstLessThan();
					break;

				case AseTokenType.GreaterThan:
					op = (_next.Type == AseTokenType.Equal) ? (AstNode)new AstGreaterThanOrEqual() : new AstGreaterThan();
					break;

				case AseTokenType.Not:
					if (_next.Type != AseTokenType.Equal)
						return null;
					op = new AstNotEqual();
					break;

				case AseTokenType.Add:
				case AseTokenType.Subtract:
				case AseTokenType.Multiply:
				case AseTokenType.Divide:
				case AseTokenType.Modulus:
				case AseTokenType.Exponent:
				case AseTokenType.Equal:
					op = AstNode.Factory(_cur.Type, _cur.Value);
					break;

				case AseTokenType.Word:
					if (!IsWord(_cur, "AND") && !IsWord(_cur, "OR"))
						return null;
					op = AstNode.Factory(_cur.Value);
					break;

				default:
					return null;
			}

			if (op is AstCompare && op.NodeString.Length == 2)
				Advance();
			Advance();
			return Node(op, line);
		}

		private static readonly string[] _reserved = { "IF", "ELSEIF", "ELSE", "END", "LOOP", "RANDOM", "OPTION", "BREAK", "CONTINUE", "RETURN", "LOCAL", "GLOBAL", "AND", "OR" };

		/// <summary>
		/// A value: literal, (expression), variable with its indexes, {name expression}, or a call.
		/// </summary>
		private AstNode ParseOperand()
		{
			int line = _cur.Line;
			AstNode node;

			switch (_cur.Type)
			{
				case AseTokenType.Numeric:
					double number;
					if (!Double.TryParse(_cur.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
						throw new ParseException(line, "Bad number '" + _cur.Value + "'");
					node = AstNode.Factory(_cur.Type, _cur.Value);
					Advance();
					return Node(node, line);

				case AseTokenType.String:
					node = AstNode.Factory(_cur.Type, _cur.Value);
					Advance();
					return Node(node, line);

				case AseTokenType.EmptyParam:
					Advance();
					return Node(new AstNull(), line);

				case AseTokenType.LeftParen:
					Advance();
					node = ParseExpression(null);
					Expect(AseTokenType.RightParen, "')'");
					node.AddFlag(AstFlag.IsGroup);
					return node;

				case AseTokenType.LeftBrace:
					Advance();
					AstNode nameNode = ParseExpression(null);
					if (_cur.Type != AseTokenType.RightBrace)
						throw new ParseException(_cur.Line, "Expected '}'");
					node = Node(AstNode.Factory(_cur.Type, _cur.Value), line);
					node.Children.Add(nameNode);
					Advance();
					return ParseIndexes(node);

				case AseTokenType.Word:
					foreach (string word in _reserved)
					{
						if (IsWord(_cur, word))
							throw Unexpected();
					}

					node = Node(AstNode.Factory(_cur.Value), line);
					Advance();
					if (node.Type != AstType.Variable)
						return node;

					if (_cur.Type == AseTokenType.LeftParen)
						return ParseCall(Node(new AstFunction(node.NodeString), line));

					return ParseIndexes(node);
			}

			throw Unexpected();
		}

		private AstNode ParseCall(AstFunction func)
		{
			Advance();
			if (_cur.Type == AseTokenType.RightParen)
			{
				Advance();
				return func;
			}

			while (true)
			{
				func.Children.Add(ParseExpression(null));
				func.IncOperandCount();

				if (_cur.Type == AseTokenType.Comma)
				{
					Advance();
					continue;
				}
				Expect(AseTokenType.RightParen, "')' after the arguments of " + func.Name);
				return func;
			}
		}

		/// <summary>
		/// name[i] or name[i][j] (also name[i, j]); at most two indexes.
		/// </summary>
		private AstNode ParseIndexes(AstNode var)
		{
			while (_cur.Type == AseTokenType.LeftBracket)
			{
				Advance();
				while (true)
				{
					if (var.NumChildren >= ((var is AstDynamicVariable) ? 3 : 2))
						throw new ParseException(_cur.Line, "Too many indexes");
					var.Children.Add(ParseExpression(null));
					var.IncOperandCount();
					if (_cur.Type != AseTokenType.Comma)
						break;
					Advance();
				}
				Expect(AseTokenType.RightBracket, "']'");
			}
			return var;
		}

		#endregion
	}
}
