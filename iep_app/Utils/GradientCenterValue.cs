/*
 * Precomputes stepped display values running from a region's center value to a target, so a screen
 * value can change gradually. SetTargetValue fills a stack from the center toward the target, and
 * each GetValue call pops one entry. Because it is a stack, the target comes out first and later
 * values move back toward the center. The stored current value changes only through
 * SetCurrentValue or a fixed SetTargetValue.
 */
using System;
using System.Collections.Generic;

namespace iep_app.Utils
{
    /// <summary>
    /// 实现相同方向的屏幕显示数值改变过程中的渐变
    /// </summary>
    class GradientCenterValue
    {
        // 过渡值栈
        private Stack<UInt32> _gradient_stack;

        // 目标值
        private UInt32 _target_value;

        // 当前值
        private UInt32 _current_value;

        // 所在区域的中心值
        private UInt32 _center;

        // double类型在调节时的最小值
        private Double _min_diff;

        /// <summary>
        /// Upper bound on the number of steps from center to target; longer distances get a bigger
        /// step.
        /// </summary>
        private readonly UInt32 _max_step;

        public GradientCenterValue(UInt32 center, Double min_diff, UInt32 max_step)
        {
            _gradient_stack = new Stack<UInt32>();

            _target_value = UInt32.MaxValue;
            _current_value = UInt32.MaxValue;

            _center = center;

            _min_diff = min_diff;

            _max_step = max_step;
        }

        public void SetCurrentValue(UInt32 current)
        {
            _current_value = current;
        }

        public UInt32 GetCurrentValue()
        {
            return _current_value;
        }

        /// <summary>
        /// 设置目标值
        /// </summary>
        /// <param name="target">目标值</param>
        /// <param name="is_fixed">是否直接设为目标值</param>
        public void SetTargetValue(UInt32 target, Boolean is_fixed = false)
        {
            // 清空临时栈
            _gradient_stack = new Stack<UInt32>();

            _target_value = target;

            if (!is_fixed)
            {
                // The unsigned subtraction wraps when the target is below the center, but the
                // Int32 cast restores the signed gap: center 50 and target 20 give -30, so diff is
                // 30.
                UInt32 diff = (UInt32)Math.Abs((Int32)(_target_value - _center));
                Double double_step_count = diff / _min_diff;
                Int32 gradient_step = 0;
                // Example with center 50, min_diff 5, max_step 10: target 80 needs 6 steps, within
                // the limit, so the step is 5. Target 200 needs 30 steps, so the step becomes
                // ceil(150 / 10) = 15.
                if (double_step_count <= _max_step)
                {
                    gradient_step = (Int32)Math.Abs(_min_diff);
                }
                else
                {
                    gradient_step = (Int32)Math.Ceiling(diff / (Double)_max_step);
                }
                // A preferred step below one truncates to zero, which would never reach the target.
                gradient_step = Math.Max(gradient_step, 1);
                if (_target_value < _center)
                {
                    gradient_step = -gradient_step;
                }
                Int32 index = (Int32)_center;
                while ((index >= _center && index <= _target_value) || (index <= _center && index >= _target_value))
                {
                    _gradient_stack.Push((UInt32)index);
                    index += gradient_step;
                }
            }
            else
            {
                _current_value = target;
            }

            // The target is added when stepping stops short of it, and it is then the first value
            // popped. A fixed target leaves this as the only entry.
            if (_gradient_stack.Count == 0 || _gradient_stack.Peek() != _target_value)
            {
                _gradient_stack.Push(_target_value);
            }
        }

        /// <summary>
        /// 获取下一个过渡值
        /// </summary>
        /// <returns>null表示已达到目标值</returns>
        public UInt32? GetValue()
        {
            // Acts as an if: one value per call, then null once the stack is empty.
            while (_gradient_stack.Count != 0)
            {
                return _gradient_stack.Pop();
            }

            return null;
        }
    }
}
